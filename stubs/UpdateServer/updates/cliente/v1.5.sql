-- Stand-in for an update script on the update server that ServiceAtualizacao downloads (http://files.example/updates/,
-- here stubs/UpdateServer): brings a client database (tbVersao) from 1.4 to 1.5; a client update (AtualizacaoCliente)
-- applies the script of the next subversion or version
IF OBJECT_ID('tbAtualizacaoAplicada') IS NULL
  CREATE TABLE tbAtualizacaoAplicada (Script varchar(100) NOT NULL, DataAplicacao datetime NOT NULL)
GO
INSERT INTO tbAtualizacaoAplicada (Script, DataAplicacao) VALUES ('v1.5', getdate())
UPDATE tbVersao SET SubVersao = 5, Patch = 0 WHERE Versao = 1 AND SubVersao = 4
GO
