DELETE FROM [dbo].[BDF2_Data];
INSERT INTO [dbo].[BDF2_Data] ([Key], [Text])
SELECT [Key], [Description] FROM [dbo].[BDF2_Table];
