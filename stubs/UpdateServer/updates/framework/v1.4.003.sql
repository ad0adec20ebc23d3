-- Stand-in for an update script on the update server that ServiceAtualizacao downloads (http://files.example/updates/,
-- here stubs/UpdateServer): brings the framework database from 1.4.2 to 1.4.3, the application's version; the run applies
-- a framework script newer than the database and not newer than the application, batch by batch (lines GO)
IF OBJECT_ID('fwAtualizacaoAplicada') IS NULL
  CREATE TABLE fwAtualizacaoAplicada (Script varchar(100) NOT NULL, DataAplicacao datetime NOT NULL)
GO
INSERT INTO fwAtualizacaoAplicada (Script, DataAplicacao) VALUES ('v1.4.003', getdate())
UPDATE fwVersao SET Patch = 3, DataAtualizacao = getdate() WHERE Versao = 1 AND SubVersao = 4 AND Patch < 3
GO
