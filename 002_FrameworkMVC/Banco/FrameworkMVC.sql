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

-- form metadata: types of HTML object (the system ones are the standard buttons and the grid), forms defined in the
-- database, their fields, keys, objects, commands (with parameters), master-detail links and triggers
CREATE TABLE fwTipoObjetoHtml (
  IdTipoObjetoHtml varchar(50) NOT NULL PRIMARY KEY,
  Descricao varchar(100) NOT NULL,
  Html varchar(max) NOT NULL,
  TagHtml varchar(50) COLLATE Latin1_General_CI_AS NOT NULL,
  FlagObjetoSistema bit NOT NULL DEFAULT 0,
  FlagSuportaCampos bit NOT NULL DEFAULT 0)
GO
CREATE TABLE fwFormulario (
  IdFormulario varchar(100) NOT NULL PRIMARY KEY,
  Titulo varchar(200) NOT NULL,
  Helper varchar(200) NULL,
  TipoFormulario varchar(20) NOT NULL DEFAULT 'Cadastro',
  TipoPesquisa varchar(20) NOT NULL DEFAULT 'BancoExterno',
  RenderizacaoDados varchar(20) NOT NULL DEFAULT 'Grid',
  ComandoSelect varchar(max) NULL,
  ComandoInsert varchar(max) NULL,
  ComandoUpdate varchar(max) NULL,
  ComandoDelete varchar(max) NULL,
  OrdemSelect varchar(200) NULL,
  ExibirTitulo bit NOT NULL DEFAULT 1,
  ExibirTituloLista bit NOT NULL DEFAULT 0,
  FlagUtilizaTransacao bit NOT NULL DEFAULT 1,
  FlagCarregaGridAutomaticamente bit NOT NULL DEFAULT 1,
  FlagCarregaDetailAutomaticamente bit NOT NULL DEFAULT 1)
GO
CREATE TABLE fwCampoFormulario (
  IdCampoFormulario int NOT NULL PRIMARY KEY,
  IdFormulario varchar(100) NOT NULL REFERENCES fwFormulario (IdFormulario),
  IdCampo varchar(100) NOT NULL,
  TipoOrigem varchar(20) NOT NULL DEFAULT 'Campo',
  CampoTabela varchar(100) NOT NULL,
  CampoTabelaOriginal varchar(100) NULL,
  Label varchar(100) NULL,
  PosicaoLabel varchar(20) NOT NULL DEFAULT 'Acima',
  Tamanho int NOT NULL DEFAULT 0,
  PosicaoLinha int NOT NULL DEFAULT 0,
  PosicaoColuna int NOT NULL DEFAULT 0,
  TamanhoColuna int NOT NULL DEFAULT 0,
  ValorInicial varchar(100) NULL,
  ApenasLeitura bit NOT NULL DEFAULT 0,
  ExibeGrid bit NOT NULL DEFAULT 0,
  Visivel bit NOT NULL DEFAULT 1,
  Requerido bit NOT NULL DEFAULT 0,
  Mascara varchar(100) NULL,
  MascaraGrid varchar(100) NULL,
  Alias varchar(50) NULL,
  CasasDecimais int NOT NULL DEFAULT 0,
  GridPosicao int NOT NULL DEFAULT 0,
  GridTamanho int NOT NULL DEFAULT 0,
  FlagFiltro bit NOT NULL DEFAULT 0,
  FlagSelecionadoPesquisaUnificada bit NOT NULL DEFAULT 0,
  FlagMultiValue bit NOT NULL DEFAULT 0,
  FlagParametro bit NOT NULL DEFAULT 0,
  Link varchar(200) NULL,
  ImagemLink varchar(200) NULL,
  LocalRender varchar(30) NOT NULL DEFAULT 'CadastroConteudo',
  Estilo varchar(200) NULL,
  MascaraEspecifica varchar(30) NULL,
  Tipo varchar(20) NOT NULL DEFAULT 'String',
  CampoHtml varchar(30) NOT NULL DEFAULT 'TextBoxField',
  FlagChave varchar(20) NOT NULL DEFAULT 'Nenhum',
  IdFormularioPesquisa varchar(100) NULL,
  SelectPesquisa varchar(max) NULL,
  TipoPesquisaCampo varchar(20) NULL,
  CampoDescricaoPesquisa varchar(100) NULL,
  ParametrosPesquisa varchar(max) NULL,
  ValoresPesquisa varchar(max) NULL)
GO
CREATE TABLE fwCampoChave (
  IdCampoChave int NOT NULL PRIMARY KEY,
  IdFormulario varchar(100) NOT NULL REFERENCES fwFormulario (IdFormulario),
  IdCampoFormulario int NOT NULL REFERENCES fwCampoFormulario (IdCampoFormulario),
  TipoChaveBanco varchar(30) NOT NULL DEFAULT 'Simples',
  SelectSequencia varchar(max) NULL,
  UpdateSequencia varchar(max) NULL,
  InsertSequencia varchar(max) NULL)
GO
CREATE TABLE fwObjetoHtml (
  IdObjetoHtml int NOT NULL PRIMARY KEY,
  IdFormulario varchar(100) NOT NULL REFERENCES fwFormulario (IdFormulario),
  IdObjeto varchar(100) NOT NULL,
  IdHtml varchar(100) NOT NULL,
  Label varchar(100) NULL,
  Visivel bit NOT NULL DEFAULT 1,
  ApenasLeitura bit NOT NULL DEFAULT 0,
  PosicaoLinha int NOT NULL DEFAULT 0,
  PosicaoColuna int NOT NULL DEFAULT 0,
  TamanhoColuna int NOT NULL DEFAULT 0,
  TamanhoLinha int NOT NULL DEFAULT 0,
  ClasseCss varchar(100) NULL,
  IdTipoObjetoHtml varchar(50) NOT NULL REFERENCES fwTipoObjetoHtml (IdTipoObjetoHtml),
  IdFormularioRef varchar(100) NULL,
  IdConsultaRef varchar(100) NULL,
  ParametrosRef varchar(200) NULL,
  Estilo varchar(200) NULL,
  LocalRender varchar(30) NOT NULL DEFAULT 'CadastroConteudo',
  FlagFormularioCshtml bit NOT NULL DEFAULT 0)
GO
CREATE TABLE fwEventoObjeto (
  IdEvento int NOT NULL PRIMARY KEY,
  IdFormulario varchar(100) NOT NULL REFERENCES fwFormulario (IdFormulario),
  TipoEvento varchar(30) NOT NULL DEFAULT 'ObjetoHtml',
  NomeEvento varchar(50) NOT NULL,
  IdCampoFormulario int NULL REFERENCES fwCampoFormulario (IdCampoFormulario),
  IdObjetoHtml int NULL REFERENCES fwObjetoHtml (IdObjetoHtml),
  MetodoSistema varchar(max) NULL,
  MetodoCliente varchar(max) NULL)
GO
CREATE TABLE fwComandoFormulario (
  IdComandoFormulario int NOT NULL PRIMARY KEY,
  IdFormulario varchar(100) NOT NULL REFERENCES fwFormulario (IdFormulario),
  NomeComando varchar(100) NOT NULL,
  ComandoSql varchar(max) NOT NULL,
  DescricaoHelp varchar(200) NULL,
  TipoComando varchar(20) NOT NULL DEFAULT 'Select',
  TipoPesquisa varchar(20) NOT NULL DEFAULT 'BancoExterno',
  FlagUtilizaTransacao bit NOT NULL DEFAULT 0,
  OrdemSqlInicial varchar(200) NULL)
GO
CREATE TABLE fwComandoParametro (
  IdComandoParametro int NOT NULL PRIMARY KEY,
  IdComandoFormulario int NULL REFERENCES fwComandoFormulario (IdComandoFormulario),
  NomeParametro varchar(100) NOT NULL,
  TipoCampoBanco varchar(20) NOT NULL DEFAULT 'String')
GO
CREATE TABLE fwFormularioMasterDetail (
  IdFormularioPai varchar(100) NOT NULL REFERENCES fwFormulario (IdFormulario),
  IdFormularioDetail varchar(100) NOT NULL REFERENCES fwFormulario (IdFormulario),
  ParametroPai varchar(100) NOT NULL,
  ParametroDetail varchar(100) NOT NULL)
GO
CREATE TABLE fwTriggerFormulario (
  IdTrigger varchar(100) NOT NULL PRIMARY KEY,
  IdFormulario varchar(100) NOT NULL REFERENCES fwFormulario (IdFormulario),
  Acao varchar(20) NOT NULL,
  MomentoAcao varchar(20) NOT NULL,
  ComandoSql varchar(max) NOT NULL,
  Ordem int NOT NULL DEFAULT 0,
  TipoMensagem varchar(20) NOT NULL DEFAULT 'Erro',
  MensagemFormatada varchar(500) NULL,
  FlagAtiva bit NOT NULL DEFAULT 1)
GO

-- the system objects every form gets (ServiceFormulario.ObterFormularioParaRenderizar) and the objects forms place
INSERT INTO fwTipoObjetoHtml (IdTipoObjetoHtml, Descricao, Html, TagHtml, FlagObjetoSistema) VALUES ('BtnNovo', 'Botão Novo', '<button type=''button'' id=''@id'' class=''fwBotao @class''>@label</button>', 'BtnNovo', 1)
INSERT INTO fwTipoObjetoHtml (IdTipoObjetoHtml, Descricao, Html, TagHtml, FlagObjetoSistema) VALUES ('BtnCancelar', 'Botão Cancelar', '<button type=''button'' id=''@id'' class=''fwBotao @class''>@label</button>', 'BtnCancelar', 1)
INSERT INTO fwTipoObjetoHtml (IdTipoObjetoHtml, Descricao, Html, TagHtml, FlagObjetoSistema) VALUES ('BtnGravar', 'Botão Gravar', '<button type=''button'' id=''@id'' class=''fwBotao @class''>@label</button>', 'BtnGravar', 1)
INSERT INTO fwTipoObjetoHtml (IdTipoObjetoHtml, Descricao, Html, TagHtml, FlagObjetoSistema) VALUES ('BtnGravarDuplicar', 'Botão Gravar e Duplicar', '<button type=''button'' id=''@id'' class=''fwBotao @class''>@label</button>', 'BtnGravarDuplicar', 1)
INSERT INTO fwTipoObjetoHtml (IdTipoObjetoHtml, Descricao, Html, TagHtml, FlagObjetoSistema) VALUES ('BtnGravarNovo', 'Botão Gravar e Novo', '<button type=''button'' id=''@id'' class=''fwBotao @class''>@label</button>', 'BtnGravarNovo', 1)
INSERT INTO fwTipoObjetoHtml (IdTipoObjetoHtml, Descricao, Html, TagHtml, FlagObjetoSistema) VALUES ('BtnExcluir', 'Botão Excluir', '<button type=''button'' id=''@id'' class=''fwBotao @class''>@label</button>', 'BtnExcluir', 1)
INSERT INTO fwTipoObjetoHtml (IdTipoObjetoHtml, Descricao, Html, TagHtml, FlagObjetoSistema) VALUES ('BtnSelecionar', 'Botão Selecionar', '<button type=''button'' id=''@id'' class=''fwBotao @class''>@label</button>', 'BtnSelecionar', 1)
INSERT INTO fwTipoObjetoHtml (IdTipoObjetoHtml, Descricao, Html, TagHtml, FlagObjetoSistema) VALUES ('jqxgrid', 'Grid do formulário', '<div id=''@id'' class=''fwGrid @class''></div>', 'jqxgrid', 1)
INSERT INTO fwTipoObjetoHtml (IdTipoObjetoHtml, Descricao, Html, TagHtml, FlagObjetoSistema) VALUES ('button', 'Botão', '<button type=''button'' id=''@id'' class=''fwBotao @class''>@label</button>', 'button', 0)
INSERT INTO fwTipoObjetoHtml (IdTipoObjetoHtml, Descricao, Html, TagHtml, FlagObjetoSistema, FlagSuportaCampos) VALUES ('formDetail', 'Formulário detalhe', '<div id=''@id'' class=''formDetail @class''>@camposEnvolvidos</div>', 'formDetail', 0, 1)
GO

-- the client's tables behind the seed forms (connection 0 is this database)
CREATE TABLE tbCliente (
  IdCliente int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Nome varchar(100) NOT NULL,
  DataCadastro datetime NOT NULL,
  Limite decimal(12,2) NULL,
  Arquivo varbinary(max) NULL,
  Arquivo_Nome varchar(200) NULL)
GO
CREATE TABLE tbPedido (
  IdPedido int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  IdCliente int NOT NULL REFERENCES tbCliente (IdCliente),
  DataPedido datetime NOT NULL,
  Observacao varchar(200) NULL)
GO
CREATE TABLE tbPedidoItem (
  IdItem int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  IdPedido int NOT NULL REFERENCES tbPedido (IdPedido),
  Produto varchar(100) NOT NULL,
  Quantidade decimal(12,2) NOT NULL,
  Valor decimal(12,2) NOT NULL)
GO
CREATE TABLE tbCategoria (
  IdCategoria int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Descricao varchar(100) NOT NULL)
GO
-- the form defined in a Razor view (Views/Formularios/Contato.cshtml)
CREATE TABLE tbContato (
  IdContato int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Nome varchar(100) NOT NULL,
  Email varchar(100) NULL,
  Telefone varchar(30) NULL)
GO

-- form Cliente: key by identity, required text and date, a decimal and a stored file; a trigger that refuses a credit
-- limit above 100.000,00 and one that reports the record saved; two form commands and a button that runs one
INSERT INTO fwFormulario (IdFormulario, Titulo, TipoFormulario, ComandoSelect, ComandoInsert, ComandoUpdate, ComandoDelete, OrdemSelect) VALUES ('Cliente', 'Clientes', 'Cadastro',
  'SELECT IdCliente, Nome, DataCadastro, Limite, Arquivo, Arquivo_Nome FROM tbCliente /*%WHERE%*/',
  'INSERT INTO tbCliente (Nome, DataCadastro, Limite, Arquivo, Arquivo_Nome) VALUES (@Nome, @DataCadastro, @Limite, @Arquivo, @Arquivo_Nome)',
  'UPDATE tbCliente SET Nome = @Nome, DataCadastro = @DataCadastro, Limite = @Limite, Arquivo = ISNULL(@Arquivo, Arquivo), Arquivo_Nome = ISNULL(@Arquivo_Nome, Arquivo_Nome) WHERE IdCliente = @IdCliente',
  'DELETE FROM tbCliente WHERE IdCliente = @IdCliente', 'IdCliente')
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, CampoHtml, PosicaoLinha, PosicaoColuna, TamanhoColuna, Tamanho, Requerido, ApenasLeitura, Visivel, ExibeGrid, GridPosicao, GridTamanho, ValorInicial, CasasDecimais)
  VALUES (1, 'Cliente', 'IdCliente', 'IdCliente', 'Código', 'Inteiro', 'TextBoxField', 1, 1, 20, 10, 0, 1, 1, 1, 1, 10, NULL, 0)
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, CampoHtml, PosicaoLinha, PosicaoColuna, TamanhoColuna, Tamanho, Requerido, ApenasLeitura, Visivel, ExibeGrid, GridPosicao, GridTamanho, ValorInicial, CasasDecimais)
  VALUES (2, 'Cliente', 'Nome', 'Nome', 'Nome', 'String', 'TextBoxField', 1, 2, 80, 100, 1, 0, 1, 1, 2, 40, NULL, 0)
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, CampoHtml, PosicaoLinha, PosicaoColuna, TamanhoColuna, Tamanho, Requerido, ApenasLeitura, Visivel, ExibeGrid, GridPosicao, GridTamanho, ValorInicial, CasasDecimais)
  VALUES (3, 'Cliente', 'DataCadastro', 'DataCadastro', 'Data de cadastro', 'Date', 'TextBoxField', 2, 1, 30, 10, 1, 0, 1, 1, 3, 15, 'DataServer', 0)
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, CampoHtml, PosicaoLinha, PosicaoColuna, TamanhoColuna, Tamanho, Requerido, ApenasLeitura, Visivel, ExibeGrid, GridPosicao, GridTamanho, ValorInicial, CasasDecimais)
  VALUES (4, 'Cliente', 'Limite', 'Limite', 'Limite de crédito', 'Decimal', 'TextBoxField', 2, 2, 30, 14, 0, 0, 1, 1, 4, 15, NULL, 2)
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, CampoHtml, PosicaoLinha, PosicaoColuna, TamanhoColuna, Tamanho, Requerido, ApenasLeitura, Visivel, ExibeGrid, GridPosicao, GridTamanho, ValorInicial, CasasDecimais)
  VALUES (5, 'Cliente', 'Arquivo', 'Arquivo', 'Arquivo', 'Binario', 'FileField', 3, 1, 60, 0, 0, 0, 1, 0, 0, 0, NULL, 0)
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, CampoHtml, PosicaoLinha, PosicaoColuna, TamanhoColuna, Tamanho, Requerido, ApenasLeitura, Visivel, ExibeGrid, GridPosicao, GridTamanho, ValorInicial, CasasDecimais)
  VALUES (6, 'Cliente', 'Arquivo_Nome', 'Arquivo_Nome', 'Nome do arquivo', 'String', 'TextBoxField', 3, 2, 40, 200, 0, 1, 1, 1, 5, 20, NULL, 0)
INSERT INTO fwCampoChave (IdCampoChave, IdFormulario, IdCampoFormulario, TipoChaveBanco) VALUES (1, 'Cliente', 1, 'AutoIncremento')
INSERT INTO fwObjetoHtml (IdObjetoHtml, IdFormulario, IdObjeto, IdHtml, Label, PosicaoLinha, PosicaoColuna, IdTipoObjetoHtml, LocalRender)
  VALUES (1, 'Cliente', 'BtnAcimaLimite', 'BtnAcimaLimite', 'Clientes com limite acima de 1.000', 0, 1, 'button', 'PesquisaRodape')
INSERT INTO fwEventoObjeto (IdEvento, IdFormulario, TipoEvento, NomeEvento, IdObjetoHtml, MetodoCliente) VALUES (1, 'Cliente', 'ObjetoHtml', 'click', 1,
  'metodosServer.ExecutarComando(''Cliente'', ''ClientesAcimaLimite'', [''LimiteMinimo=1000''], function (dados) { utils.ShowMessage($.map(dados, function (c) { return c.Nome; }).join(''<br/>'') || ''Nenhum cliente'', ''Clientes com limite acima de 1.000''); });')
INSERT INTO fwComandoFormulario (IdComandoFormulario, IdFormulario, NomeComando, ComandoSql, TipoComando, OrdemSqlInicial)
  VALUES (1, 'Cliente', 'ClientesAcimaLimite', 'SELECT IdCliente, Nome, Limite FROM tbCliente WHERE Limite >= @LimiteMinimo', 'Select', 'Nome')
INSERT INTO fwComandoParametro (IdComandoParametro, IdComandoFormulario, NomeParametro, TipoCampoBanco) VALUES (1, 1, 'LimiteMinimo', 'Decimal')
INSERT INTO fwComandoFormulario (IdComandoFormulario, IdFormulario, NomeComando, ComandoSql, TipoComando, FlagUtilizaTransacao, OrdemSqlInicial)
  VALUES (2, 'Cliente', 'DefinirLimite', 'UPDATE tbCliente SET Limite = @Limite WHERE IdCliente = @IdCliente', 'ExecucaoSql', 1, NULL)
INSERT INTO fwComandoParametro (IdComandoParametro, IdComandoFormulario, NomeParametro, TipoCampoBanco) VALUES (2, 2, 'IdCliente', 'Inteiro')
INSERT INTO fwComandoParametro (IdComandoParametro, IdComandoFormulario, NomeParametro, TipoCampoBanco) VALUES (3, 2, 'Limite', 'Decimal')
INSERT INTO fwTriggerFormulario (IdTrigger, IdFormulario, Acao, MomentoAcao, ComandoSql, Ordem, TipoMensagem, MensagemFormatada)
  VALUES ('tgCliente1', 'Cliente', 'InsertUpdate', 'Before', 'SELECT @Nome WHERE @Limite > 100000', 0, 'Erro', 'O limite de crédito do cliente {0} não pode passar de 100.000,00')
INSERT INTO fwTriggerFormulario (IdTrigger, IdFormulario, Acao, MomentoAcao, ComandoSql, Ordem, TipoMensagem, MensagemFormatada)
  VALUES ('tgCliente2', 'Cliente', 'Insert', 'After', 'SELECT Nome, IdCliente FROM tbCliente WHERE IdCliente = @IdCliente', 1, 'Aviso', 'Cliente {0} incluído com o código {1}')
GO

-- master-detail: Pedido (master) and PedidoItem (detail kept in the page until the master is saved: Offline)
INSERT INTO fwFormulario (IdFormulario, Titulo, TipoFormulario, ComandoSelect, ComandoInsert, ComandoUpdate, ComandoDelete, OrdemSelect) VALUES ('Pedido', 'Pedidos', 'Cadastro',
  'SELECT IdPedido, IdCliente, DataPedido, Observacao FROM tbPedido /*%WHERE%*/',
  'INSERT INTO tbPedido (IdCliente, DataPedido, Observacao) VALUES (@IdCliente, @DataPedido, @Observacao)',
  'UPDATE tbPedido SET IdCliente = @IdCliente, DataPedido = @DataPedido, Observacao = @Observacao WHERE IdPedido = @IdPedido',
  'DELETE FROM tbPedido WHERE IdPedido = @IdPedido', 'IdPedido')
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, PosicaoLinha, PosicaoColuna, TamanhoColuna, Requerido, ApenasLeitura, ExibeGrid, GridPosicao, ValorInicial)
  VALUES (11, 'Pedido', 'IdPedido', 'IdPedido', 'Pedido', 'Inteiro', 1, 1, 20, 0, 1, 1, 1, NULL)
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, PosicaoLinha, PosicaoColuna, TamanhoColuna, Requerido, ApenasLeitura, ExibeGrid, GridPosicao, ValorInicial)
  VALUES (12, 'Pedido', 'IdCliente', 'IdCliente', 'Código do cliente', 'Inteiro', 1, 2, 20, 1, 0, 1, 2, NULL)
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, PosicaoLinha, PosicaoColuna, TamanhoColuna, Requerido, ApenasLeitura, ExibeGrid, GridPosicao, ValorInicial)
  VALUES (13, 'Pedido', 'DataPedido', 'DataPedido', 'Data', 'Date', 1, 3, 30, 1, 0, 1, 3, 'DataServer')
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, PosicaoLinha, PosicaoColuna, TamanhoColuna, Requerido, ApenasLeitura, ExibeGrid, GridPosicao, ValorInicial)
  VALUES (14, 'Pedido', 'Observacao', 'Observacao', 'Observação', 'String', 2, 1, 100, 0, 0, 1, 4, NULL)
INSERT INTO fwCampoChave (IdCampoChave, IdFormulario, IdCampoFormulario, TipoChaveBanco) VALUES (11, 'Pedido', 11, 'AutoIncremento')
INSERT INTO fwObjetoHtml (IdObjetoHtml, IdFormulario, IdObjeto, IdHtml, Label, PosicaoLinha, PosicaoColuna, TamanhoColuna, IdTipoObjetoHtml, IdFormularioRef, LocalRender)
  VALUES (11, 'Pedido', 'ItensPedido', 'ItensPedido', 'Itens', 3, 1, 100, 'formDetail', 'PedidoItem', 'CadastroConteudo')
INSERT INTO fwFormulario (IdFormulario, Titulo, TipoFormulario, ComandoSelect, ComandoInsert, ComandoUpdate, ComandoDelete, OrdemSelect) VALUES ('PedidoItem', 'Itens do pedido', 'Offline',
  'SELECT IdItem, IdPedido, Produto, Quantidade, Valor FROM tbPedidoItem /*%WHERE%*/',
  'INSERT INTO tbPedidoItem (IdPedido, Produto, Quantidade, Valor) VALUES (@IdPedido, @Produto, @Quantidade, @Valor)',
  'UPDATE tbPedidoItem SET Produto = @Produto, Quantidade = @Quantidade, Valor = @Valor WHERE IdItem = @IdItem',
  'DELETE FROM tbPedidoItem WHERE IdItem = @IdItem', 'IdItem')
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, PosicaoLinha, PosicaoColuna, TamanhoColuna, Requerido, Visivel, ExibeGrid, GridPosicao, FlagParametro, FlagFiltro, CasasDecimais)
  VALUES (21, 'PedidoItem', 'IdItem', 'IdItem', 'Item', 'Inteiro', 1, 1, 10, 0, 0, 1, 1, 0, 0, 0)
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, PosicaoLinha, PosicaoColuna, TamanhoColuna, Requerido, Visivel, ExibeGrid, GridPosicao, FlagParametro, FlagFiltro, CasasDecimais)
  VALUES (22, 'PedidoItem', 'IdPedido', 'IdPedido', 'Pedido', 'Inteiro', 1, 2, 10, 0, 0, 0, 0, 1, 1, 0)
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, PosicaoLinha, PosicaoColuna, TamanhoColuna, Requerido, Visivel, ExibeGrid, GridPosicao, FlagParametro, FlagFiltro, CasasDecimais)
  VALUES (23, 'PedidoItem', 'Produto', 'Produto', 'Produto', 'String', 1, 3, 50, 1, 1, 1, 2, 0, 0, 0)
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, PosicaoLinha, PosicaoColuna, TamanhoColuna, Requerido, Visivel, ExibeGrid, GridPosicao, FlagParametro, FlagFiltro, CasasDecimais)
  VALUES (24, 'PedidoItem', 'Quantidade', 'Quantidade', 'Quantidade', 'Decimal', 1, 4, 20, 1, 1, 1, 3, 0, 0, 2)
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, PosicaoLinha, PosicaoColuna, TamanhoColuna, Requerido, Visivel, ExibeGrid, GridPosicao, FlagParametro, FlagFiltro, CasasDecimais)
  VALUES (25, 'PedidoItem', 'Valor', 'Valor', 'Valor', 'Decimal', 1, 5, 20, 1, 1, 1, 4, 0, 0, 2)
INSERT INTO fwCampoChave (IdCampoChave, IdFormulario, IdCampoFormulario, TipoChaveBanco) VALUES (21, 'PedidoItem', 21, 'AutoIncremento')
INSERT INTO fwFormularioMasterDetail (IdFormularioPai, IdFormularioDetail, ParametroPai, ParametroDetail) VALUES ('Pedido', 'PedidoItem', 'IdPedido', 'IdPedido')
GO

-- inline form: the grid itself is edited
INSERT INTO fwFormulario (IdFormulario, Titulo, TipoFormulario, ComandoSelect, ComandoInsert, ComandoUpdate, ComandoDelete, OrdemSelect) VALUES ('Categoria', 'Categorias', 'Inline',
  'SELECT IdCategoria, Descricao FROM tbCategoria /*%WHERE%*/',
  'INSERT INTO tbCategoria (Descricao) VALUES (@Descricao)',
  'UPDATE tbCategoria SET Descricao = @Descricao WHERE IdCategoria = @IdCategoria',
  'DELETE FROM tbCategoria WHERE IdCategoria = @IdCategoria', 'IdCategoria')
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, PosicaoLinha, PosicaoColuna, TamanhoColuna, Requerido, ApenasLeitura, ExibeGrid, GridPosicao, GridTamanho)
  VALUES (31, 'Categoria', 'IdCategoria', 'IdCategoria', 'Código', 'Inteiro', 1, 1, 20, 0, 1, 1, 1, 20)
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, PosicaoLinha, PosicaoColuna, TamanhoColuna, Requerido, ApenasLeitura, ExibeGrid, GridPosicao, GridTamanho)
  VALUES (32, 'Categoria', 'Descricao', 'Descricao', 'Descrição', 'String', 1, 2, 80, 1, 0, 1, 2, 80)
INSERT INTO fwCampoChave (IdCampoChave, IdFormulario, IdCampoFormulario, TipoChaveBanco) VALUES (31, 'Categoria', 31, 'AutoIncremento')
GO

-- search form (TipoFormulario Pesquisa): the grid only, with Selecionar
INSERT INTO fwFormulario (IdFormulario, Titulo, TipoFormulario, ComandoSelect, OrdemSelect) VALUES ('ClientePesquisa', 'Pesquisa de clientes', 'Pesquisa',
  'SELECT IdCliente, Nome, Limite FROM tbCliente /*%WHERE%*/', 'Nome')
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, PosicaoLinha, PosicaoColuna, ExibeGrid, GridPosicao, GridTamanho, CasasDecimais)
  VALUES (41, 'ClientePesquisa', 'IdCliente', 'IdCliente', 'Código', 'Inteiro', 1, 1, 1, 1, 20, 0)
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, PosicaoLinha, PosicaoColuna, ExibeGrid, GridPosicao, GridTamanho, CasasDecimais)
  VALUES (42, 'ClientePesquisa', 'Nome', 'Nome', 'Nome', 'String', 1, 2, 1, 2, 60, 0)
INSERT INTO fwCampoFormulario (IdCampoFormulario, IdFormulario, IdCampo, CampoTabela, Label, Tipo, PosicaoLinha, PosicaoColuna, ExibeGrid, GridPosicao, GridTamanho, CasasDecimais)
  VALUES (43, 'ClientePesquisa', 'Limite', 'Limite', 'Limite', 'Decimal', 1, 3, 1, 3, 20, 2)
INSERT INTO fwCampoChave (IdCampoChave, IdFormulario, IdCampoFormulario, TipoChaveBanco) VALUES (41, 'ClientePesquisa', 41, 'Simples')
INSERT INTO fwObjetoHtml (IdObjetoHtml, IdFormulario, IdObjeto, IdHtml, Label, PosicaoLinha, PosicaoColuna, IdTipoObjetoHtml, LocalRender)
  VALUES (41, 'ClientePesquisa', 'BtnSelecionar', 'BtnSelecionar', 'Selecionar', 0, 2, 'BtnSelecionar', 'PesquisaRodape')
GO

-- menu entries of the forms (fwMenu; Config.xml lists the same)
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('CadCategoria', 'Categorias', 'FormularioBD/Categoria', 4, 'CAD')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'CadCategoria')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (2, 'CadCategoria')
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('PesqCliente', 'Pesquisa de clientes', 'FormularioBD/ClientePesquisa', 5, 'CAD')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'PesqCliente')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (2, 'PesqCliente')
GO

-- ===== reports, pivot grid, report grid and client printing (#14: W8-W11, W17) =====
-- reports (fwRelatorio) and dynamic reports (fwRelatorioDinamico): parameters, commands, rules and links as XML; their
-- layouts; which groups may run a layout; the saved pivot/grid layouts (cubes) of a report's tables
CREATE TABLE fwRelatorio (
  IdRelatorio varchar(100) NOT NULL PRIMARY KEY,
  Titulo varchar(200) NULL,
  XmlParametros varchar(max) NULL,
  XmlRegras varchar(max) NULL,
  XmlComandos varchar(max) NULL,
  XmlRelacionamentos varchar(max) NULL,
  XsdComandos varchar(max) NULL)
GO
CREATE TABLE fwRelatorioLayout (
  IdRelatorio varchar(100) NOT NULL REFERENCES fwRelatorio (IdRelatorio),
  IdLayout varchar(100) NOT NULL,
  Titulo varchar(200) NULL,
  TipoRelatorio varchar(30) NOT NULL DEFAULT 'Grafico',
  TipoSaidaRelatorio varchar(20) NULL,
  Xml varchar(max) NULL,
  XmlCompilado varchar(max) NULL,
  XmlFiltros varchar(max) NULL,
  Help varchar(max) NULL,
  QtdLinhas int NOT NULL DEFAULT 0,
  QtdColunas int NOT NULL DEFAULT 0,
  ModeloImpressoraPadrao varchar(30) NOT NULL DEFAULT 'ModoGrafico',
  CppPadrao varchar(30) NOT NULL DEFAULT 'CppNaoDefinido',
  LppPadrao varchar(30) NOT NULL DEFAULT 'LppNaoDefinido',
  PRIMARY KEY (IdRelatorio, IdLayout))
GO
CREATE TABLE fwRelatorioDinamico (
  IdRelatorio varchar(100) NOT NULL PRIMARY KEY,
  Titulo varchar(200) NULL,
  XmlParametros varchar(max) NULL,
  XmlRegras varchar(max) NULL,
  XmlComandos varchar(max) NULL,
  XmlRelacionamentos varchar(max) NULL,
  XsdComandos varchar(max) NULL)
GO
CREATE TABLE fwRelatorioDinamicoLayout (
  IdRelatorio varchar(100) NOT NULL REFERENCES fwRelatorioDinamico (IdRelatorio),
  IdLayout varchar(100) NOT NULL,
  Titulo varchar(200) NULL,
  TipoRelatorio varchar(30) NOT NULL DEFAULT 'Grafico',
  TipoSaidaRelatorio varchar(20) NULL,
  Xml varchar(max) NULL,
  XmlCompilado varchar(max) NULL,
  XmlFiltros varchar(max) NULL,
  Help varchar(max) NULL,
  QtdLinhas int NOT NULL DEFAULT 0,
  QtdColunas int NOT NULL DEFAULT 0,
  ModeloImpressoraPadrao varchar(30) NOT NULL DEFAULT 'ModoGrafico',
  CppPadrao varchar(30) NOT NULL DEFAULT 'CppNaoDefinido',
  LppPadrao varchar(30) NOT NULL DEFAULT 'LppNaoDefinido',
  PRIMARY KEY (IdRelatorio, IdLayout))
GO
-- grants: RepoRelatorio.InsereDireitoUsuarioLogadoLayout also looks the grant up by IdUsuario
CREATE TABLE fwPerfilGrupoRelatorio (IdPerfilGrupo int NOT NULL, IdRelatorio varchar(100) NOT NULL, IdLayout varchar(100) NOT NULL, IdUsuario int NULL)
GO
CREATE TABLE fwPerfilGrupoRelatorioDinamico (IdPerfilGrupo int NOT NULL, IdRelatorio varchar(100) NOT NULL, IdLayout varchar(100) NOT NULL, IdUsuario int NULL)
GO
-- TipoRelatorio: 0 report, 1 dynamic report (ETipoRelatorioCubo); TipoVisualizacao: 0 grid, 1 pivot grid
CREATE TABLE fwRelatorioLayoutGrid (
  IdSequencia int NOT NULL PRIMARY KEY,
  TipoRelatorio int NOT NULL DEFAULT 0,
  TipoVisualizacao int NOT NULL DEFAULT 0,
  Titulo varchar(200) NULL,
  IdRelatorio varchar(100) NOT NULL,
  IdLayout varchar(100) NOT NULL,
  Tabela varchar(100) NULL,
  XmlConfiguracao varchar(max) NULL,
  XmlCampos varchar(max) NULL)
GO

-- clients and orders the reports show
INSERT INTO tbCliente (Nome, DataCadastro, Limite) VALUES ('Ana Souza', '2024-01-05', 1500.00)
INSERT INTO tbCliente (Nome, DataCadastro, Limite) VALUES ('Bruno Lima', '2024-02-10', 800.00)
INSERT INTO tbCliente (Nome, DataCadastro, Limite) VALUES ('Carla Dias', '2024-03-15', 2500.00)
GO
INSERT INTO tbPedido (IdCliente, DataPedido, Observacao) SELECT IdCliente, '2024-04-01', 'Primeiro pedido' FROM tbCliente WHERE Nome = 'Ana Souza'
INSERT INTO tbPedido (IdCliente, DataPedido, Observacao) SELECT IdCliente, '2024-04-02', 'Entrega urgente' FROM tbCliente WHERE Nome = 'Carla Dias'
GO

-- report ClientesCadastro: a date parameter (DataInicial, used by the rule FiltroData) and a text one (Nome, optional:
-- its line starts with # and is left out when no value is chosen); commands Clientes and Pedidos linked by IdCliente
INSERT INTO fwRelatorio (IdRelatorio, Titulo, XmlParametros, XmlRegras, XmlComandos, XmlRelacionamentos) VALUES ('ClientesCadastro', 'Clientes por data de cadastro',
  '<ListaParametros>
  <ParametroRelatorio><TipoCampo>Date</TipoCampo><IdParametro>DataInicial</IdParametro><CampoReferente>DataCadastro</CampoReferente><Label>Cadastrados a partir de</Label><TipoParametro>Comum</TipoParametro><FlagValorUnico>true</FlagValorUnico><Ordem>1</Ordem><FormaRenderizacaoTela>Abaixo</FormaRenderizacaoTela></ParametroRelatorio>
  <ParametroRelatorio><TipoCampo>String</TipoCampo><IdParametro>Nome</IdParametro><CampoReferente>Nome</CampoReferente><Label>Nome</Label><TipoParametro>Comum</TipoParametro><FlagValorUnico>false</FlagValorUnico><Ordem>2</Ordem><FormaRenderizacaoTela>Abaixo</FormaRenderizacaoTela></ParametroRelatorio>
</ListaParametros>',
  '<ListaRegras>
  <RegraRelatorio><IdRegra>FiltroData</IdRegra><Descricao>$SE DataInicial != "Null" : AND DataCadastro &gt;= [DataInicial] $
$FIMSE</Descricao></RegraRelatorio>
</ListaRegras>',
  '<ListaComandos>
  <ComandoRelatorio><Id>Clientes</Id><Comando>SELECT IdCliente, Nome, DataCadastro, Limite FROM tbCliente
WHERE 1 = 1
%FiltroData%
# AND {Nome}
ORDER BY Nome</Comando><Ordem>1</Ordem><FlagExecucao>true</FlagExecucao></ComandoRelatorio>
  <ComandoRelatorio><Id>Pedidos</Id><Comando>SELECT IdPedido, IdCliente, DataPedido, Observacao FROM tbPedido ORDER BY IdPedido</Comando><Ordem>2</Ordem><FlagExecucao>true</FlagExecucao></ComandoRelatorio>
</ListaComandos>',
  '<ListaRelacionamentos>
  <LigacaoRelatorio><ComandoPai>Clientes</ComandoPai><ComandoFilho>Pedidos</ComandoFilho><ItemsLigacao><ItemLigacaoRelatorio><CampoPai>IdCliente</CampoPai><CampoFilho>IdCliente</CampoFilho></ItemLigacaoRelatorio></ItemsLigacao></LigacaoRelatorio>
</ListaRelacionamentos>')
GO
-- layouts: a graphic one (title, the client columns, count and sum of the credit limit) and a dot-matrix one
INSERT INTO fwRelatorioLayout (IdRelatorio, IdLayout, Titulo, TipoRelatorio, TipoSaidaRelatorio, Xml) VALUES ('ClientesCadastro', 'Padrao', 'Clientes (padrão)', 'Grafico', 'Pdf',
  '<?xml version="1.0" encoding="utf-8"?>
<XtraReportsLayoutSerializer Name="Padrao" DisplayName="Clientes por data de cadastro" ScriptReferencesString="FrameworkMVC.FuncoesRelatorio.dll">
  <Bands>
    <Item1 ControlType="TopMarginBand" Name="topMarginBand1"><Controls><Item1 ControlType="XRLabel" Name="lbTitulo" Text="Clientes por data de cadastro" /></Controls></Item1>
    <Item2 ControlType="DetailBand" Name="detailBand1"><Controls>
      <Item1 ControlType="XRLabel" Name="lbCodigo"><DataBindings><Item1 PropertyName="Text" DataMember="Clientes.IdCliente" /></DataBindings></Item1>
      <Item2 ControlType="XRLabel" Name="lbNome"><DataBindings><Item1 PropertyName="Text" DataMember="Clientes.Nome" /></DataBindings></Item2>
      <Item3 ControlType="XRLabel" Name="lbData"><DataBindings><Item1 PropertyName="Text" DataMember="Clientes.DataCadastro" FormatString="{0:dd/MM/yyyy}" /></DataBindings></Item3>
      <Item4 ControlType="XRLabel" Name="lbLimite"><DataBindings><Item1 PropertyName="Text" DataMember="Clientes.Limite" FormatString="{0:n2}" /></DataBindings></Item4>
    </Controls></Item2>
    <Item3 ControlType="ReportFooterBand" Name="ReportFooter"><Controls>
      <Item1 ControlType="XRLabel" Name="lbRodapeTotal" Text="Total:" />
      <Item2 ControlType="XRLabel" Name="lbRodapeContador"><DataBindings><Item1 PropertyName="Text" DataMember="Clientes.IdCliente" /></DataBindings><Summary FormatString="{0:#.}" Running="Report" Func="Count" /></Item2>
      <Item3 ControlType="XRLabel" Name="lbRodapeLimite"><DataBindings><Item1 PropertyName="Text" DataMember="Clientes.Limite" /></DataBindings><Summary FormatString="{0:n2}" Running="Report" Func="Sum" /></Item3>
    </Controls></Item3>
  </Bands>
</XtraReportsLayoutSerializer>')
INSERT INTO fwRelatorioLayout (IdRelatorio, IdLayout, Titulo, TipoRelatorio, TipoSaidaRelatorio, QtdLinhas, QtdColunas, ModeloImpressoraPadrao, CppPadrao, LppPadrao)
  VALUES ('ClientesCadastro', 'Matricial', 'Clientes (matricial)', 'Matricial', 'Texto', 60, 80, 'Epson', 'Cpp12', 'Lpp6')
GO
-- dynamic report: one command, its layout made by Relatorio/SaveLayoutDinamico or seeded here without an XML layout
INSERT INTO fwRelatorioDinamico (IdRelatorio, Titulo, XmlComandos) VALUES ('LimiteClientes', 'Limite de crédito dos clientes',
  '<ListaComandos><ComandoRelatorio><Id>Limites</Id><Comando>SELECT Nome, Limite FROM tbCliente ORDER BY Limite DESC</Comando><Ordem>1</Ordem><FlagExecucao>true</FlagExecucao></ComandoRelatorio></ListaComandos>')
INSERT INTO fwRelatorioDinamicoLayout (IdRelatorio, IdLayout, Titulo, TipoRelatorio, TipoSaidaRelatorio) VALUES ('LimiteClientes', 'Padrao', 'Limites (padrão)', 'Grafico', 'Pdf')
GO
-- only the administrators' group may run them
INSERT INTO fwPerfilGrupoRelatorio (IdPerfilGrupo, IdRelatorio, IdLayout) VALUES (1, 'ClientesCadastro', 'Padrao')
INSERT INTO fwPerfilGrupoRelatorio (IdPerfilGrupo, IdRelatorio, IdLayout) VALUES (1, 'ClientesCadastro', 'Matricial')
INSERT INTO fwPerfilGrupoRelatorioDinamico (IdPerfilGrupo, IdRelatorio, IdLayout) VALUES (1, 'LimiteClientes', 'Padrao')
GO
-- a saved pivot layout of the Clientes table: names in rows, the credit limit summed in the data area
INSERT INTO fwRelatorioLayoutGrid (IdSequencia, TipoRelatorio, TipoVisualizacao, Titulo, IdRelatorio, IdLayout, Tabela, XmlConfiguracao, XmlCampos) VALUES (1, 0, 1, 'Limite por cliente', 'ClientesCadastro', 'Padrao', 'Clientes',
  '<ConfiguracaoPivotGrid><VisualizarTotalTree>Far</VisualizarTotalTree><GerarSeriesColunas>false</GerarSeriesColunas><ExibirTotalColunas>true</ExibirTotalColunas><ExibirTotalLinhas>true</ExibirTotalLinhas></ConfiguracaoPivotGrid>',
  '<ListaCampos>
  <CampoRelatorio><IdCampo>IdCliente0</IdCampo><Name>IdCliente</Name><Caption>IdCliente</Caption><Ordem>0</Ordem><Visible>false</Visible><PivotArea>FilterArea</PivotArea><PivotSummaryType>Sum</PivotSummaryType><PivotSummaryDisplayType>Default</PivotSummaryDisplayType><FormatType>None</FormatType><FormatString /></CampoRelatorio>
  <CampoRelatorio><IdCampo>Nome1</IdCampo><Name>Nome</Name><Caption>Cliente</Caption><Ordem>0</Ordem><Visible>true</Visible><PivotArea>RowArea</PivotArea><PivotSummaryType>Count</PivotSummaryType><PivotSummaryDisplayType>Default</PivotSummaryDisplayType><FormatType>None</FormatType><FormatString /></CampoRelatorio>
  <CampoRelatorio><IdCampo>DataCadastro2</IdCampo><Name>DataCadastro</Name><Caption>DataCadastro</Caption><Ordem>0</Ordem><Visible>false</Visible><PivotArea>FilterArea</PivotArea><PivotSummaryType>Count</PivotSummaryType><PivotSummaryDisplayType>Default</PivotSummaryDisplayType><FormatType>None</FormatType><FormatString /></CampoRelatorio>
  <CampoRelatorio><IdCampo>Limite3</IdCampo><Name>Limite</Name><Caption>Limite</Caption><Ordem>0</Ordem><Visible>true</Visible><PivotArea>DataArea</PivotArea><PivotSummaryType>Sum</PivotSummaryType><PivotSummaryDisplayType>Default</PivotSummaryDisplayType><FormatType>Numeric</FormatType><FormatString>n2</FormatString></CampoRelatorio>
</ListaCampos>')
-- and a saved grid layout (jqxGrid state: the columns shown and the sort)
INSERT INTO fwRelatorioLayoutGrid (IdSequencia, TipoRelatorio, TipoVisualizacao, Titulo, IdRelatorio, IdLayout, Tabela, XmlConfiguracao, XmlCampos) VALUES (2, 0, 0, 'Por limite', 'ClientesCadastro', 'Padrao', 'Clientes',
  '{"width":"100%","height":400,"pagenum":0,"pagesize":20,"pagesizeoptions":["5","10","20"],"sortcolumn":"Limite","sortdirection":{"ascending":false,"descending":true},"selectedrowindexes":[],"selectedrowindex":-1,"filters":{"filterscount":0},"groups":[],"columns":{"IdCliente":{"width":80,"hidden":false,"pinned":false,"groupable":true,"resizable":true,"draggable":true,"text":"IdCliente","align":"left","cellsalign":"left","index":0},"Nome":{"width":200,"hidden":false,"pinned":false,"groupable":true,"resizable":true,"draggable":true,"text":"Nome","align":"left","cellsalign":"left","index":1},"DataCadastro":{"width":120,"hidden":true,"pinned":false,"groupable":true,"resizable":true,"draggable":true,"text":"DataCadastro","align":"left","cellsalign":"left","index":2},"Limite":{"width":120,"hidden":false,"pinned":false,"groupable":true,"resizable":true,"draggable":true,"text":"Limite","align":"left","cellsalign":"left","index":3}}}', NULL)
GO
-- the report menus (administrators only)
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('REL', 'Relatórios', NULL, 3, NULL)
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('RelRelatorios', 'Relatórios', 'Relatorio/Index', 1, 'REL')
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('RelDinamicos', 'Relatórios dinâmicos', 'Relatorio/Dinamico', 2, 'REL')
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('RelDefinicao', 'Definição de relatórios', 'Definicao/ClientesCadastro', 3, 'REL')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'REL')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'RelRelatorios')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'RelDinamicos')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'RelDefinicao')
GO

-- searches (W7), server commands (W14) and e-mail (W16)
-- simple searches (ConsultaSimples): grid fields, keys and parameters; Clientes over tbCliente with the parameter
-- LimiteMinimo, ClientesCadastro tied to the form Cliente (opens the form)
CREATE TABLE fwConsultaSimples (
  IdConsulta varchar(100) NOT NULL PRIMARY KEY,
  Titulo varchar(200) NOT NULL,
  TipoPesquisa varchar(20) NOT NULL DEFAULT 'BancoExterno',
  ComandoSelect varchar(max) NULL,
  ComandoSelectPorId varchar(max) NULL,
  OrdemSelect varchar(200) NULL,
  IdCampoDescricao varchar(100) NULL,
  IdFormulario varchar(100) NULL,
  IdFormularioManutencao varchar(100) NULL,
  FlagCarregaGridAutomaticamente bit NOT NULL DEFAULT 1)
GO
CREATE TABLE fwCampoConsulta (
  IdCampoConsulta int NOT NULL PRIMARY KEY,
  IdConsulta varchar(100) NOT NULL REFERENCES fwConsultaSimples (IdConsulta),
  IdCampo varchar(100) NOT NULL,
  CampoTabela varchar(100) NOT NULL,
  CampoTabelaOriginal varchar(100) NULL,
  Label varchar(100) NULL,
  Tamanho int NOT NULL DEFAULT 0,
  PosicaoColuna int NOT NULL DEFAULT 0,
  Visivel bit NOT NULL DEFAULT 1,
  Mascara varchar(100) NULL,
  Tipo varchar(20) NOT NULL DEFAULT 'String',
  Alias varchar(50) NULL,
  CampoDescricaoPesquisa varchar(100) NULL,
  FlagFiltro bit NOT NULL DEFAULT 1,
  FlagSelecionadoPesquisaUnificada bit NOT NULL DEFAULT 0)
GO
CREATE TABLE fwCampoConsultaChave (
  IdCampoConsultaChave int NOT NULL PRIMARY KEY,
  IdConsulta varchar(100) NOT NULL REFERENCES fwConsultaSimples (IdConsulta),
  IdCampoConsulta int NOT NULL REFERENCES fwCampoConsulta (IdCampoConsulta),
  TipoChaveBanco varchar(20) NOT NULL DEFAULT 'Simples')
GO
CREATE TABLE fwParametroConsulta (
  IdParametroConsulta int NOT NULL PRIMARY KEY,
  IdConsulta varchar(100) NOT NULL REFERENCES fwConsultaSimples (IdConsulta),
  IdParametro varchar(100) NOT NULL,
  NomeParametro varchar(100) NOT NULL,
  Label varchar(100) NULL,
  TipoParametro varchar(20) NOT NULL DEFAULT 'String',
  TipoComplexo varchar(20) NOT NULL DEFAULT 'Comum',
  EhBetween bit NOT NULL DEFAULT 0,
  Condicoes varchar(200) NULL,
  TamanhoColuna int NOT NULL DEFAULT 0,
  Estilo varchar(200) NULL,
  OpcoesTipoComplexo varchar(max) NULL,
  ComandoSelect varchar(max) NULL)
GO
INSERT INTO fwConsultaSimples (IdConsulta, Titulo, ComandoSelect, ComandoSelectPorId, OrdemSelect, IdCampoDescricao) VALUES ('Clientes', 'Consulta de clientes',
  'SELECT IdCliente, Nome, DataCadastro, Limite FROM tbCliente WHERE ISNULL(Limite, 0) >= @LimiteMinimo /*%ANDWHERE%*/',
  'SELECT IdCliente, Nome FROM tbCliente /*%WHERE%*/', 'Nome', 'Nome')
INSERT INTO fwCampoConsulta (IdCampoConsulta, IdConsulta, IdCampo, CampoTabela, Label, Tamanho, PosicaoColuna, Tipo) VALUES (1, 'Clientes', 'IdCliente', 'IdCliente', 'Código', 10, 1, 'Inteiro')
INSERT INTO fwCampoConsulta (IdCampoConsulta, IdConsulta, IdCampo, CampoTabela, Label, Tamanho, PosicaoColuna, Tipo) VALUES (2, 'Clientes', 'Nome', 'Nome', 'Nome', 50, 2, 'String')
INSERT INTO fwCampoConsulta (IdCampoConsulta, IdConsulta, IdCampo, CampoTabela, Label, Tamanho, PosicaoColuna, Tipo) VALUES (3, 'Clientes', 'DataCadastro', 'DataCadastro', 'Data de cadastro', 20, 3, 'Date')
INSERT INTO fwCampoConsulta (IdCampoConsulta, IdConsulta, IdCampo, CampoTabela, Label, Tamanho, PosicaoColuna, Tipo) VALUES (4, 'Clientes', 'Limite', 'Limite', 'Limite de crédito', 20, 4, 'Decimal')
INSERT INTO fwCampoConsultaChave (IdCampoConsultaChave, IdConsulta, IdCampoConsulta, TipoChaveBanco) VALUES (1, 'Clientes', 1, 'AutoIncremento')
INSERT INTO fwParametroConsulta (IdParametroConsulta, IdConsulta, IdParametro, NomeParametro, Label, TipoParametro, TamanhoColuna) VALUES (1, 'Clientes', 'LimiteMinimo', 'LimiteMinimo', 'Limite mínimo', 'Decimal', 30)
INSERT INTO fwConsultaSimples (IdConsulta, Titulo, ComandoSelect, IdFormulario) VALUES ('ClientesCadastro', 'Cadastro de clientes', 'SELECT IdCliente, Nome FROM tbCliente /*%WHERE%*/', 'Cliente')
GO
-- the client of an order is looked up by code (PesquisaSimples: the field's SelectPesquisa)
UPDATE fwCampoFormulario SET TipoOrigem = 'Pesquisa', CampoHtml = 'PesquisaSimplesField', IdFormularioPesquisa = 'Clientes', TipoPesquisaCampo = 'BancoExterno',
  SelectPesquisa = 'SELECT IdCliente, Nome FROM tbCliente', CampoDescricaoPesquisa = 'Nome' WHERE IdCampoFormulario = 12
GO
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('CON', 'Consultas', NULL, 3, NULL)
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('ConClientes', 'Clientes', 'Consulta/Clientes', 1, 'CON')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'CON')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'ConClientes')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (2, 'CON')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (2, 'ConClientes')
GO

-- server commands (ComandoServer, by group and name) and their parameters
CREATE TABLE fwComandoServer (
  IdComandoServer int NOT NULL PRIMARY KEY,
  GrupoComando varchar(100) NOT NULL,
  NomeComando varchar(100) NOT NULL,
  ComandoSql varchar(max) NOT NULL,
  DescricaoHelp varchar(200) NULL,
  TipoComando varchar(20) NOT NULL DEFAULT 'Select',
  TipoPesquisa varchar(20) NOT NULL DEFAULT 'BancoExterno',
  FlagUtilizaTransacao bit NOT NULL DEFAULT 0,
  OrdemSqlInicial varchar(200) NULL,
  UNIQUE (GrupoComando, NomeComando))
GO
ALTER TABLE fwComandoParametro ADD IdComandoServer int NULL REFERENCES fwComandoServer (IdComandoServer)
GO
INSERT INTO fwComandoServer (IdComandoServer, GrupoComando, NomeComando, ComandoSql, TipoComando) VALUES (1, 'Clientes', 'ListarClientes', 'SELECT IdCliente, Nome, Limite FROM tbCliente WHERE Nome LIKE @Nome ORDER BY Nome', 'Select')
INSERT INTO fwComandoServer (IdComandoServer, GrupoComando, NomeComando, ComandoSql, TipoComando) VALUES (2, 'Clientes', 'ExisteCliente', 'SELECT IdCliente FROM tbCliente WHERE Nome = @Nome', 'Select')
INSERT INTO fwComandoServer (IdComandoServer, GrupoComando, NomeComando, ComandoSql, TipoComando, FlagUtilizaTransacao) VALUES (3, 'Clientes', 'DefinirLimite', 'UPDATE tbCliente SET Limite = @Limite WHERE IdCliente = @IdCliente', 'ExecucaoSql', 1)
INSERT INTO fwComandoServer (IdComandoServer, GrupoComando, NomeComando, ComandoSql, TipoComando, FlagUtilizaTransacao) VALUES (4, 'Categorias', 'IncluirCategoria', 'INSERT INTO tbCategoria (Descricao) VALUES (@Descricao)', 'ExecucaoSql', 1)
INSERT INTO fwComandoServer (IdComandoServer, GrupoComando, NomeComando, ComandoSql, TipoComando, FlagUtilizaTransacao) VALUES (5, 'Categorias', 'ExcluirCategoria', 'DELETE FROM tbCategoria WHERE Descricao LIKE @Descricao', 'ExecucaoSql', 1)
INSERT INTO fwComandoServer (IdComandoServer, GrupoComando, NomeComando, ComandoSql, TipoComando, TipoPesquisa) VALUES (6, 'Email', 'ServidorUsuario',
  'SELECT ServidorEmail AS host, AutentUsuario AS usuario, AutentSenha AS senha, PortaEmail AS porta, FlagCriptografiaSSL AS utilizarSSL FROM fwUsuario WHERE Apelido = @Apelido', 'Select', 'BancoFramework')
INSERT INTO fwComandoParametro (IdComandoParametro, IdComandoServer, NomeParametro, TipoCampoBanco) VALUES (101, 1, 'Nome', 'String')
INSERT INTO fwComandoParametro (IdComandoParametro, IdComandoServer, NomeParametro, TipoCampoBanco) VALUES (102, 2, 'Nome', 'String')
INSERT INTO fwComandoParametro (IdComandoParametro, IdComandoServer, NomeParametro, TipoCampoBanco) VALUES (103, 3, 'IdCliente', 'Inteiro')
INSERT INTO fwComandoParametro (IdComandoParametro, IdComandoServer, NomeParametro, TipoCampoBanco) VALUES (104, 3, 'Limite', 'Decimal')
INSERT INTO fwComandoParametro (IdComandoParametro, IdComandoServer, NomeParametro, TipoCampoBanco) VALUES (105, 4, 'Descricao', 'String')
INSERT INTO fwComandoParametro (IdComandoParametro, IdComandoServer, NomeParametro, TipoCampoBanco) VALUES (106, 5, 'Descricao', 'String')
INSERT INTO fwComandoParametro (IdComandoParametro, IdComandoServer, NomeParametro, TipoCampoBanco) VALUES (107, 6, 'Apelido', 'String')
GO
-- the administrator's mail server (read by the command Email/ServidorUsuario): the SMTP stand-in on this machine
UPDATE fwUsuario SET Email = 'admin@empresa.example', ServidorEmail = '127.0.0.1', AutentUsuario = 'admin', AutentSenha = 'admin', PortaEmail = 2525 WHERE IdUsuario = 1
GO

-- #13 part B: rights (W18), form designer (W19), metadata export/import (W12) and system update (W21)
-- the administration pages (Config.xml lists the same menus)
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('AdmPermissoes', 'Permissões', 'Formulario/Permissoes', 2, 'ADM')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'AdmPermissoes')
GO
-- the javascript functions and the events per HTML tag the form designer offers (fwGetEventos)
CREATE TABLE fwFuncaoJavascript (
  IdFuncaoJavascript varchar(100) NOT NULL PRIMARY KEY,
  Nome varchar(100) NOT NULL,
  ChamadaSistema varchar(200) NULL,
  ChamadaCliente varchar(200) NULL,
  FuncaoSistema varchar(max) NULL,
  FuncaoCliente varchar(max) NULL)
GO
CREATE TABLE fwEventoHtml (TagHtml varchar(50) NOT NULL, Descricao varchar(50) NOT NULL, PRIMARY KEY (TagHtml, Descricao))
GO
-- the events of the objects of one HTML tag (an empty TagHtml: the events of every tag)
CREATE FUNCTION dbo.fwGetEventos (@tagHtml varchar(50)) RETURNS TABLE AS
  RETURN (SELECT Descricao FROM fwEventoHtml WHERE TagHtml = @tagHtml OR TagHtml = '')
GO
INSERT INTO fwEventoHtml (TagHtml, Descricao) VALUES ('', 'click')
INSERT INTO fwEventoHtml (TagHtml, Descricao) VALUES ('', 'focus')
INSERT INTO fwEventoHtml (TagHtml, Descricao) VALUES ('', 'blur')
INSERT INTO fwEventoHtml (TagHtml, Descricao) VALUES ('input', 'change')
INSERT INTO fwEventoHtml (TagHtml, Descricao) VALUES ('input', 'keyup')
INSERT INTO fwEventoHtml (TagHtml, Descricao) VALUES ('select', 'change')
GO
INSERT INTO fwFuncaoJavascript (IdFuncaoJavascript, Nome, ChamadaSistema, ChamadaCliente, FuncaoSistema, FuncaoCliente) VALUES ('MostrarMensagem', 'Mostrar uma mensagem',
  'utils.ShowMessage(mensagem, titulo);', NULL, 'utils.ShowMessage', NULL)
GO
-- W12: a simple search over the client table and a server command, exported and imported with the form, the menu
INSERT INTO fwConsultaSimples (IdConsulta, Titulo, ComandoSelect, OrdemSelect, IdCampoDescricao)
  VALUES ('ConsultaClientes', 'Consulta de clientes', 'SELECT IdCliente, Nome FROM tbCliente /*%WHERE%*/', 'Nome', 'Nome')
INSERT INTO fwCampoConsulta (IdCampoConsulta, IdConsulta, IdCampo, CampoTabela, Label, Tamanho, PosicaoColuna, Tipo)
  VALUES (9001, 'ConsultaClientes', 'IdCliente', 'IdCliente', 'Código', 10, 1, 'Inteiro')
INSERT INTO fwCampoConsulta (IdCampoConsulta, IdConsulta, IdCampo, CampoTabela, Label, Tamanho, PosicaoColuna, Tipo)
  VALUES (9002, 'ConsultaClientes', 'Nome', 'Nome', 'Nome', 60, 2, 'String')
INSERT INTO fwCampoConsultaChave (IdCampoConsultaChave, IdConsulta, IdCampoConsulta, TipoChaveBanco) VALUES (9001, 'ConsultaClientes', 9001, 'Simples')
INSERT INTO fwParametroConsulta (IdParametroConsulta, IdConsulta, IdParametro, NomeParametro, Label, TipoParametro)
  VALUES (9001, 'ConsultaClientes', 'Nome', 'Nome', 'Nome', 'String')
GO
INSERT INTO fwComandoServer (IdComandoServer, GrupoComando, NomeComando, ComandoSql, DescricaoHelp, TipoComando, TipoPesquisa)
  VALUES (9001, 'Cliente', 'LimiteCliente', 'SELECT IdCliente, Nome, Limite FROM tbCliente WHERE IdCliente = @IdCliente', 'Limite de crédito de um cliente', 'Select', 'BancoExterno')
INSERT INTO fwComandoParametro (IdComandoParametro, IdComandoServer, NomeParametro, TipoCampoBanco) VALUES (9001, 9001, 'IdCliente', 'Inteiro')
GO
-- W21: the login of the system update (AtualizacaoController.ValidaLoginAtualizacao): an administrator only
INSERT INTO fwComandoServer (IdComandoServer, GrupoComando, NomeComando, ComandoSql, DescricaoHelp, TipoComando, TipoPesquisa)
  VALUES (9002, 'Atualizacao', 'Login', 'SELECT IdUsuario, Nome, FlagAdministrador FROM fwUsuario WHERE Apelido = @Apelido AND Senha = @Senha', 'Login da atualização do sistema', 'Select', 'BancoFramework')
INSERT INTO fwComandoParametro (IdComandoParametro, IdComandoServer, NomeParametro, TipoCampoBanco) VALUES (9002, 9002, 'Apelido', 'String')
INSERT INTO fwComandoParametro (IdComandoParametro, IdComandoServer, NomeParametro, TipoCampoBanco) VALUES (9003, 9002, 'Senha', 'String')
GO
-- the version of the client database (tbVersao, ServiceAtualizacao.ValidarScriptBancoCliente); connection 0 is this database
CREATE TABLE tbVersao (Versao int NOT NULL, SubVersao int NOT NULL, Patch int NOT NULL)
GO
INSERT INTO tbVersao (Versao, SubVersao, Patch) VALUES (1, 4, 0)
GO
-- menus of the designer, the export, the import and the update
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('AdmRib', 'Editor de formulários', 'RibManutencao/SelecaoFormulario', 3, 'ADM')
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('AdmExportacao', 'Exportação', 'Export/Exportacao', 4, 'ADM')
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('AdmImportacao', 'Importação', 'Export/Importacao', 5, 'ADM')
INSERT INTO fwMenu (IdMenu, Nome, Link, Ordem, IdMenuPai) VALUES ('AdmAtualizacao', 'Atualização do sistema', 'Atualizacao/LoginAtualizacaoSistema', 6, 'ADM')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'AdmRib')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'AdmExportacao')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'AdmImportacao')
INSERT INTO fwPerfilGrupoMenu (IdPerfilGrupo, IdMenu) VALUES (1, 'AdmAtualizacao')
GO

-- #14 W17, reports section continued (after the server command table): the label print of ZebraTest's page
-- (metodosServer.ImprimirEtiqueta: SetComandosImpressao, then ComandoServer/ImpressaoEtiqueta), one ZPL label per client
INSERT INTO fwComandoServer (IdComandoServer, GrupoComando, NomeComando, ComandoSql, DescricaoHelp, TipoComando)
  VALUES (1401, 'Etiquetas', 'Clientes', 'SELECT CONCAT(''^XA^FO50,50^A0N,40,40^FD'', Nome, ''^FS^XZ'') AS Etiqueta FROM tbCliente WHERE Nome LIKE @Nome ORDER BY Nome', 'Etiquetas dos clientes', 'Select')
INSERT INTO fwComandoParametro (IdComandoParametro, IdComandoServer, NomeParametro, TipoCampoBanco) VALUES (1401, 1401, 'Nome', 'String')
GO
