-- Fields follow the package of the Form whose Body holds them: source_id is the Body's id.
SELECT b.[id] AS source_id, pd.[name] AS package_name
FROM [innovator].[BODY] AS b
INNER JOIN [innovator].[FORM] AS f ON b.[source_id] = f.[id]
INNER JOIN [innovator].[PACKAGEELEMENT] AS pe ON pe.[element_id] = f.[config_id]
INNER JOIN [innovator].[PACKAGEGROUP] AS pg ON pe.[source_id] = pg.[id]
INNER JOIN [innovator].[PACKAGEDEFINITION] AS pd ON pg.[source_id] = pd.[id]
