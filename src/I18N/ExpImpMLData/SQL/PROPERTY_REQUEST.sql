-- Properties follow the package of their ItemType: source_id is the ItemType's id.
SELECT it.[id] AS source_id, pd.[name] AS package_name
FROM [innovator].[ITEMTYPE] AS it
INNER JOIN [innovator].[PACKAGEELEMENT] AS pe ON pe.[element_id] = it.[config_id]
INNER JOIN [innovator].[PACKAGEGROUP] AS pg ON pe.[source_id] = pg.[id]
INNER JOIN [innovator].[PACKAGEDEFINITION] AS pd ON pg.[source_id] = pd.[id]
