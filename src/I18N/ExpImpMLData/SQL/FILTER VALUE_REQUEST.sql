-- Filter Values follow the package of their List: source_id is the List's id.
SELECT l.[id] AS source_id, pd.[name] AS package_name
FROM [innovator].[LIST] AS l
INNER JOIN [innovator].[PACKAGEELEMENT] AS pe ON pe.[element_id] = l.[config_id]
INNER JOIN [innovator].[PACKAGEGROUP] AS pg ON pe.[source_id] = pg.[id]
INNER JOIN [innovator].[PACKAGEDEFINITION] AS pd ON pg.[source_id] = pd.[id]
