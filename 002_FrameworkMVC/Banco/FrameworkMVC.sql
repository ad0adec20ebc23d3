-- FrameworkMVC: framework database (fw* tables: version, companies, users, groups, menus, rights, connections and the
-- form metadata), T-SQL. make webdb loads it into the database FrameworkMVC on the SQL Server stand-in.

-- version of the database: must equal ConfiguracaoVersaoSistema (1.4.3)
CREATE TABLE fwVersao (Versao int NOT NULL, SubVersao int NOT NULL, Patch int NOT NULL, DataAtualizacao datetime NULL)
GO
INSERT INTO fwVersao (Versao, SubVersao, Patch, DataAtualizacao) VALUES (1, 4, 3, getdate())
GO

CREATE TABLE fwEmpresa (
  IdEmpresa int NOT NULL PRIMARY KEY,
  Nome varchar(100) NOT NULL,
  Titulo varchar(100) NULL,
  ChaveIdentificacao varchar(50) NULL,
  FlagAtiva bit NOT NULL DEFAULT 1)
GO
CREATE TABLE fwUsuario (
  IdUsuario int NOT NULL PRIMARY KEY,
  IdEmpresa int NOT NULL REFERENCES fwEmpresa (IdEmpresa),
  Nome varchar(100) NOT NULL,
  Apelido varchar(50) NOT NULL UNIQUE,
  Senha varchar(50) NOT NULL,
  FlagAdministrador bit NOT NULL DEFAULT 0,
  SessaoUsuario int NOT NULL DEFAULT 0,
  Email varchar(100) NULL,
  ServidorEmail varchar(100) NULL,
  AutentUsuario varchar(100) NULL,
  AutentSenha varchar(100) NULL,
  PortaEmail int NOT NULL DEFAULT 0,
  FlagCriptografiaSSL bit NOT NULL DEFAULT 0,
  FlagConfirmacaoLeitura bit NOT NULL DEFAULT 0,
  FlagReceberCopiaEmail bit NOT NULL DEFAULT 0)
GO
CREATE TABLE fwPerfilGrupo (IdPerfilGrupo int NOT NULL PRIMARY KEY, Descricao varchar(100) NOT NULL)
GO
CREATE TABLE fwUsuarioPerfilGrupo (
  IdUsuario int NOT NULL REFERENCES fwUsuario (IdUsuario),
  IdPerfilGrupo int NOT NULL REFERENCES fwPerfilGrupo (IdPerfilGrupo),
  PRIMARY KEY (IdUsuario, IdPerfilGrupo))
GO
-- the support user's dynamic password (apelido "IXVINIA-nome")
CREATE TABLE fwSenhaDinamica (Usuario varchar(50) NOT NULL, Senha varchar(50) NOT NULL, DataValidade datetime NOT NULL)
GO

-- menus (used when Config.xml has no MenuAplicacao) and who may open them
CREATE TABLE fwMenu (
  IdMenu varchar(50) NOT NULL PRIMARY KEY,
  Nome varchar(100) NOT NULL,
  Link varchar(200) NULL,
  FlagLinkExterno bit NOT NULL DEFAULT 0,
  Ordem int NOT NULL DEFAULT 0,
  FlagAcaoCrud bit NOT NULL DEFAULT 1,
  IdMenuPai varchar(50) NULL REFERENCES fwMenu (IdMenu))
GO
CREATE TABLE fwPerfilGrupoMenu (
  IdPerfilGrupo int NOT NULL REFERENCES fwPerfilGrupo (IdPerfilGrupo),
  IdMenu varchar(50) NOT NULL,
  PRIMARY KEY (IdPerfilGrupo, IdMenu))
GO
CREATE TABLE fwPerfilUsuario (
  IdUsuario int NOT NULL REFERENCES fwUsuario (IdUsuario),
  IdMenu varchar(50) NOT NULL,
  FlagAcesso bit NOT NULL DEFAULT 1,
  PRIMARY KEY (IdUsuario, IdMenu))
GO
-- rights of a program per group (RepoAcesso)
CREATE TABLE fwPerfilGrupoPropriedade (
  Programa varchar(100) NOT NULL,
  IdPerfilGrupo int NOT NULL,
  Propriedade varchar(100) NOT NULL,
  Valor varchar(100) NULL,
  PRIMARY KEY (Programa, IdPerfilGrupo, Propriedade))
GO
CREATE TABLE fwPerfilGrupoPropriedadeFormulario (
  Programa varchar(100) NOT NULL,
  IdPerfilGrupo int NOT NULL,
  IdFormulario varchar(100) NOT NULL,
  Valor varchar(10) NULL,
  PRIMARY KEY (Programa, IdPerfilGrupo, IdFormulario))
GO

-- client databases offered at login (ConexaoBanco); connection 0 is this same database
CREATE TABLE fwConexaoBanco (
  IdConexao int NOT NULL PRIMARY KEY,
  Nome varchar(100) NOT NULL,
  Servidor varchar(100) NOT NULL,
  BancoDados varchar(100) NOT NULL,
  Usuario varchar(100) NULL,
  Senha varchar(100) NULL)
GO

-- state of a screen object per user (RepoConfiguracao) and general settings
CREATE TABLE tbConfigObjetoUsuario (
  IdUsuario int NOT NULL,
  IdEmpresa int NOT NULL,
  IdFormulario varchar(100) NOT NULL,
  IdObjeto varchar(100) NOT NULL,
  Estado varchar(max) NULL,
  PRIMARY KEY (IdUsuario, IdEmpresa, IdFormulario, IdObjeto))
GO
CREATE TABLE tbConfiguracaoGeral (ServerIxvinia varchar(200) NULL)
GO

-- seed: one company, an administrator (group 1) and a plain user (group 2), the menus and connection 0
INSERT INTO fwEmpresa (IdEmpresa, Nome, Titulo, ChaveIdentificacao, FlagAtiva) VALUES (1, 'Empresa Modelo Ltda', 'Empresa Modelo', 'EMP01', 1)
GO
INSERT INTO fwUsuario (IdUsuario, IdEmpresa, Nome, Apelido, Senha, FlagAdministrador) VALUES (1, 1, 'Administrador', 'admin', 'admin123', 1)
INSERT INTO fwUsuario (IdUsuario, IdEmpresa, Nome, Apelido, Senha, FlagAdministrador) VALUES (2, 1, 'Usuario Comum', 'usuario', 'usuario123', 0)
GO
INSERT INTO fwPerfilGrupo (IdPerfilGrupo, Descricao) VALUES (1, 'Administradores')
INSERT INTO fwPerfilGrupo (IdPerfilGrupo, Descricao) VALUES (2, 'Usuarios')
GO
INSERT INTO fwUsuarioPerfilGrupo (IdUsuario, IdPerfilGrupo) VALUES (1, 1)
INSERT INTO fwUsuarioPerfilGrupo (IdUsuario, IdPerfilGrupo) VALUES (2, 2)
GO
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('CAD', 'Cadastros', NULL, 1, NULL)
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('CadCliente', 'Clientes', 'FormularioBD/Cliente', 1, 'CAD')
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('CadPedido', 'Pedidos', 'FormularioBD/Pedido', 2, 'CAD')
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('CadContato', 'Contatos', 'Formulario/Contato', 3, 'CAD')
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('ADM', 'Administração', NULL, 2, NULL)
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('AdmCache', 'Limpar cache', 'Configuracao/ClearAllCache', 1, 'ADM')
GO
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'CAD')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'CadCliente')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'CadPedido')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'CadContato')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'ADM')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'AdmCache')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (2, 'CAD')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (2, 'CadCliente')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (2, 'CadPedido')
GO
INSERT INTO fwConexaoBanco (IdConexao, Nome, Servidor, BancoDados, Usuario, Senha) VALUES (0, 'Framework', '127.0.0.1,1433', 'FrameworkMVC', 'sa', 'sa')
GO
INSERT INTO tbConfiguracaoGeral (ServerIxvinia) VALUES ('127.0.0.1')
GO
