CREATE DATABASE IF NOT EXISTS [dbo];
CREATE TABLE IF NOT EXISTS [dbo].[Canvas_Document] (
    [DocumentID] CHAR(36) NOT NULL PRIMARY KEY,
    [Content] LONGTEXT NULL
);
CREATE USER IF NOT EXISTS 'pddbx'@'%' IDENTIFIED BY 'pddbx';
GRANT ALL ON [dbo].* TO 'pddbx'@'%';
