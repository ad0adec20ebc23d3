-- Ixvinia Web (SQL Server): the web ERP tables BrilaNex reads and writes in web mode (TipoSistema=2) through the Fiscal API,
-- the payment function GetFormasPagamentoNotaFiscal, the SAT tables (as ObGestor.verificaTabelasconf creates them; the
-- program adds their default rows) and seed data for company 1 (tbEntidade 'M000001'), one customer with a delivery
-- address and one invoice of two items paid two ways, waiting for its coupon.
CREATE TABLE SatConfiguracoes (
    IdConfiguracao int IDENTITY(1,1) NOT NULL,
    IdEmpresa int NOT NULL,
    Nome varchar(200) NULL,
    Configuracao varchar(max) NULL
)
GO
CREATE TABLE SatImpressao (
    CodUsuario numeric(5, 0) NOT NULL,
    Empresa numeric(2, 0) NOT NULL,
    Impressora varchar(100) NOT NULL,
    PRIMARY KEY (CodUsuario, Empresa)
)
GO
CREATE TABLE SatTransacoes (
    Identificador int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    XmlRequisicao varchar(max) NULL,
    XmlResposta varchar(max) NULL,
    Operacao int NOT NULL,
    Status int NOT NULL,
    NumeroSessao int NULL,
    NumeroCupom int NULL,
    CodControle int NULL,
    IdEmpresa int NULL,
    CodigoRetorno varchar(10) NULL,
    MensagemRetorno varchar(500) NULL,
    CodigoRetornoSEFAZ varchar(10) NULL,
    MensagemRetornoSEFAZ varchar(500) NULL,
    CodigoProximaEtapa varchar(10) NULL,
    MensagemProximaEtapa varchar(500) NULL,
    DataHoraCadastro datetime NULL,
    DataHoraResposta datetime NULL
)
GO
CREATE TABLE tbEstado (
    IdEstado char(2) NOT NULL PRIMARY KEY,
    Nome varchar(40) NULL
)
GO
CREATE TABLE tbCidade (
    IdCidade int NOT NULL PRIMARY KEY,
    Nome varchar(60) NOT NULL,
    IdEstado char(2) NULL,
    CodigoIBGE int NULL
)
GO
CREATE TABLE tbEntidade (
    IdEntidade varchar(7) NOT NULL PRIMARY KEY,
    NumCNPJ varchar(14) NULL,
    RazaoSocial varchar(60) NULL,
    NomeFantasia varchar(60) NULL,
    NumInscricaoEstadual varchar(20) NULL,
    NumInscricaoMunicipal varchar(20) NULL,
    TipoPessoa char(1) NULL,
    TipoIndicadorIE int NULL,
    NumSuframa varchar(9) NULL,
    Logradouro varchar(60) NULL,
    Endereco varchar(60) NULL,
    Numero varchar(10) NULL,
    Complemento varchar(60) NULL,
    Bairro varchar(60) NULL,
    CEP varchar(9) NULL,
    TelefoneCom1 varchar(20) NULL,
    TelefoneRes varchar(20) NULL,
    IdCidade int NULL
)
GO
-- IdTipoEndereco: 1 billing, 2 delivery
CREATE TABLE tbEnderecoEntidade (
    IdEnderecoEntidade int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    IdEntidade varchar(7) NOT NULL,
    IdTipoEndereco int NOT NULL,
    Endereco varchar(60) NULL,
    Bairro varchar(60) NULL,
    Complemento varchar(60) NULL,
    Cep varchar(9) NULL,
    IdCidade int NULL
)
GO
CREATE TABLE fwUsuario (
    IdUsuario int NOT NULL PRIMARY KEY,
    IdEmpresa int NOT NULL,
    Nome varchar(60) NULL,
    Apelido varchar(15) NULL
)
GO
CREATE TABLE ftCondPagto (
    IdCondPagto int NOT NULL PRIMARY KEY,
    Descricao varchar(40) NULL,
    QuantParcela int NULL
)
GO
CREATE TABLE tbCEST (
    IdCEST int NOT NULL PRIMARY KEY,
    CEST varchar(7) NULL
)
GO
CREATE TABLE prClassificacaoNCM (
    IdClassificacao int NOT NULL PRIMARY KEY,
    CodigoNCM varchar(10) NULL,
    IdCEST int NULL
)
GO
CREATE TABLE prProduto (
    IdProduto int NOT NULL PRIMARY KEY,
    Descricao varchar(120) NULL,
    IdUnidadeVenda varchar(6) NULL,
    TipoOrigemFiscal int NULL,
    NumFabricante varchar(20) NULL
)
GO
CREATE TABLE fiEquipamentoCF (
    NumSerie varchar(20) NOT NULL PRIMARY KEY,
    IdEmpresa int NOT NULL
)
GO
-- TipoNotaCupom: 1 invoice and coupon, 2 the coupon replaces the invoice; NFeStatusNota: 2 in process, 4 issued,
-- 6 cancelled, 3 cancel failed
CREATE TABLE fiNotaFiscal (
    IdNotaFiscal int NOT NULL PRIMARY KEY,
    IdEmpresa int NOT NULL,
    TipoMovimento int NOT NULL,
    DataMovimento datetime NULL,
    IdEntidade varchar(7) NULL,
    IdUsuario int NULL,
    IdCondPagto int NULL,
    ValorFrete numeric(12, 2) NULL,
    ValorSeguro numeric(12, 2) NULL,
    ValorDespesas numeric(12, 2) NULL,
    ValorTotal numeric(12, 2) NULL,
    TipoNotaCupom int NOT NULL,
    NumeroDocumento int NULL,
    Especie varchar(5) NULL,
    Modelo varchar(2) NULL,
    NFeStatusNota int NULL,
    NFeCampoChave varchar(10) NULL,
    NFeChaveAcesso varchar(44) NULL
)
GO
-- StatusImpCupom: 0 waiting for its coupon, 1 issued, 2 in process, 3 cancel requested, 4 cancelled, 5 cancel failed
CREATE TABLE fiCupomFiscal (
    IdNotaFiscal int NOT NULL PRIMARY KEY,
    IdEmpresa int NOT NULL,
    NumCupom int NULL,
    NumEquipamento varchar(20) NULL,
    StatusImpCupom int NOT NULL DEFAULT 0,
    DataHoraEmissao datetime NULL,
    Especie varchar(5) NULL,
    Modelo varchar(2) NULL,
    CampoChave varchar(10) NULL,
    ChaveAcesso varchar(44) NULL,
    Mensagem varchar(200) NULL
)
GO
CREATE TABLE fiNotaFiscalObservacao (
    IdNotaFiscal int NOT NULL,
    IdTipoObs int NOT NULL,
    Observacao varchar(200) NULL
)
GO
CREATE TABLE fiNotaFiscalItem (
    IdNotaFiscalItem int NOT NULL PRIMARY KEY,
    IdEmpresa int NOT NULL,
    IdNotaFiscal int NOT NULL,
    IdProduto int NOT NULL,
    Descricao varchar(120) NULL,
    IdClassificacao int NULL,
    QuantAtendida numeric(12, 4) NULL,
    ValorLiquido numeric(12, 4) NULL,
    ValorTotal numeric(12, 2) NULL,
    ValorDescProdutoRateado numeric(12, 2) NULL,
    ValorDespesas numeric(12, 2) NULL
)
GO
-- one row a fiNotaFiscalItem, of the same id
CREATE TABLE fiNotaFiscalItemImposto (
    IdNotaFiscalItemImposto int NOT NULL PRIMARY KEY,
    IdCFOP int NULL,
    AliqImpConsFederal numeric(12, 2) NULL,
    AliqImpConsEstadual numeric(12, 2) NULL,
    AliqImpConsMunicipal numeric(12, 2) NULL,
    CstICMS varchar(3) NULL,
    CstCSOSN varchar(3) NULL,
    AliqICMS numeric(5, 2) NULL,
    PercReducaoBaseICMS numeric(5, 2) NULL,
    ValorBaseICMS numeric(12, 2) NULL,
    ValorBasePIS numeric(12, 2) NULL,
    ValorBaseCOFINS numeric(12, 2) NULL,
    CstPIS varchar(2) NULL,
    CstCOFINS varchar(2) NULL,
    AliqPIS numeric(7, 4) NULL,
    ValorPIS numeric(12, 2) NULL,
    AliqCOFINS numeric(7, 4) NULL,
    ValorCOFINS numeric(12, 2) NULL,
    ValorIPI numeric(12, 2) NULL
)
GO
-- how an invoice is paid: CodigoFormaPagto is the SAT payment code (cMP: 1 cash, 3 credit card, ...)
CREATE TABLE fiNotaFiscalPagamento (
    IdNotaFiscal int NOT NULL,
    NumParcela int NOT NULL,
    CodigoFormaPagto int NOT NULL,
    Valor numeric(12, 2) NOT NULL,
    PRIMARY KEY (IdNotaFiscal, NumParcela)
)
GO
-- The payments of an invoice by SAT payment code, as the coupon lists them.
CREATE FUNCTION dbo.GetFormasPagamentoNotaFiscal (@IdNotaFiscal int)
RETURNS TABLE
AS
RETURN (SELECT CodigoFormaPagto, SUM(Valor) AS Valor FROM fiNotaFiscalPagamento WHERE IdNotaFiscal = @IdNotaFiscal GROUP BY CodigoFormaPagto)
GO

INSERT INTO tbEstado (IdEstado, Nome) VALUES ('SP', 'SÃO PAULO')
INSERT INTO tbCidade (IdCidade, Nome, IdEstado, CodigoIBGE) VALUES (1, 'RIBEIRÃO PRETO', 'SP', 3543402)
INSERT INTO tbCidade (IdCidade, Nome, IdEstado, CodigoIBGE) VALUES (2, 'SÃO PAULO', 'SP', 3550308)
INSERT INTO tbEntidade (IdEntidade, NumCNPJ, RazaoSocial, NomeFantasia, NumInscricaoEstadual, NumInscricaoMunicipal, TipoPessoa, TipoIndicadorIE,
    Logradouro, Endereco, Numero, Complemento, Bairro, CEP, TelefoneCom1, TelefoneRes, IdCidade)
    VALUES ('M000001', '14200166000166', 'BRILA COMERCIO DE FERRAGENS LTDA', 'BRILA FERRAGENS', '111111111111', '123123', 'J', 1,
    'RUA TIBIRIÇÁ', 'RUA TIBIRIÇÁ, 1000', '1000', '', 'CENTRO', '14010-090', '(16) 3610-0000', '(16) 3610-0000', 1)
INSERT INTO tbEntidade (IdEntidade, NumCNPJ, RazaoSocial, NomeFantasia, NumInscricaoEstadual, TipoPessoa, TipoIndicadorIE,
    Logradouro, Endereco, Numero, Complemento, Bairro, CEP, TelefoneCom1, IdCidade)
    VALUES ('C000001', '11222333000181', 'OFICINA MECÂNICA ESTRELA LTDA', 'OFICINA ESTRELA', '222333444555', 'J', 1,
    'AVENIDA PAULISTA', 'AVENIDA PAULISTA, 500', '500', 'SALA 12', 'BELA VISTA', '01310-100', '(11) 3333-4444', 2)
INSERT INTO tbEnderecoEntidade (IdEntidade, IdTipoEndereco, Endereco, Bairro, Complemento, Cep, IdCidade)
    VALUES ('C000001', 1, 'AVENIDA PAULISTA, 500', 'BELA VISTA', 'SALA 12', '01310-100', 2)
INSERT INTO tbEnderecoEntidade (IdEntidade, IdTipoEndereco, Endereco, Bairro, Complemento, Cep, IdCidade)
    VALUES ('C000001', 2, 'RUA AUGUSTA, 1500', 'CONSOLAÇÃO', 'FUNDOS', '01304-001', 2)
INSERT INTO fwUsuario (IdUsuario, IdEmpresa, Nome, Apelido) VALUES (1, 1, 'ADMINISTRADOR', 'ADMIN')
INSERT INTO fwUsuario (IdUsuario, IdEmpresa, Nome, Apelido) VALUES (2, 1, 'MARIA CAIXA', 'MARIA')
INSERT INTO ftCondPagto (IdCondPagto, Descricao, QuantParcela) VALUES (1, 'A VISTA', 0)
INSERT INTO ftCondPagto (IdCondPagto, Descricao, QuantParcela) VALUES (2, 'CARTÃO 30 DIAS', 1)
INSERT INTO tbCEST (IdCEST, CEST) VALUES (1, '1001200')
INSERT INTO prClassificacaoNCM (IdClassificacao, CodigoNCM, IdCEST) VALUES (1, '7318.15.00', 1)
INSERT INTO prClassificacaoNCM (IdClassificacao, CodigoNCM, IdCEST) VALUES (2, '8205.40.00', NULL)
INSERT INTO prProduto (IdProduto, Descricao, IdUnidadeVenda, TipoOrigemFiscal, NumFabricante) VALUES (1001, 'PARAFUSO SEXTAVADO 1/4', 'PC', 0, 'PS14')
INSERT INTO prProduto (IdProduto, Descricao, IdUnidadeVenda, TipoOrigemFiscal, NumFabricante) VALUES (1002, 'CHAVE DE FENDA 6MM', 'UN', 0, '')
INSERT INTO fiEquipamentoCF (NumSerie, IdEmpresa) VALUES ('900004019', 1)

-- Invoice 1001 (TipoMovimento 2), customer C000001 with a delivery address, waiting for its coupon (StatusImpCupom 0):
-- 10 x 0.50 + 2 x 12.90 = 30.80, paid 10.80 in cash and 20.00 by credit card.
INSERT INTO fiNotaFiscal (IdNotaFiscal, IdEmpresa, TipoMovimento, DataMovimento, IdEntidade, IdUsuario, IdCondPagto,
    ValorFrete, ValorSeguro, ValorDespesas, ValorTotal, TipoNotaCupom, Especie, NFeStatusNota)
    VALUES (1001, 1, 2, GETDATE(), 'C000001', 2, 2, 0, 0, 0, 30.80, 2, 'CF', 0)
INSERT INTO fiCupomFiscal (IdNotaFiscal, IdEmpresa, NumEquipamento, StatusImpCupom) VALUES (1001, 1, '900004019', 0)
INSERT INTO fiNotaFiscalItem (IdNotaFiscalItem, IdEmpresa, IdNotaFiscal, IdProduto, Descricao, IdClassificacao, QuantAtendida,
    ValorLiquido, ValorTotal, ValorDescProdutoRateado, ValorDespesas)
    VALUES (1, 1, 1001, 1001, 'PARAFUSO SEXTAVADO 1/4', 1, 10, 0.50, 5.00, 0, 0)
INSERT INTO fiNotaFiscalItem (IdNotaFiscalItem, IdEmpresa, IdNotaFiscal, IdProduto, Descricao, IdClassificacao, QuantAtendida,
    ValorLiquido, ValorTotal, ValorDescProdutoRateado, ValorDespesas)
    VALUES (2, 1, 1001, 1002, 'CHAVE DE FENDA 6MM', 2, 2, 12.90, 25.80, 0, 0)
INSERT INTO fiNotaFiscalItemImposto (IdNotaFiscalItemImposto, IdCFOP, AliqImpConsFederal, AliqImpConsEstadual, AliqImpConsMunicipal,
    CstICMS, CstCSOSN, AliqICMS, PercReducaoBaseICMS, ValorBaseICMS, ValorBasePIS, ValorBaseCOFINS, CstPIS, CstCOFINS, AliqPIS, ValorPIS,
    AliqCOFINS, ValorCOFINS, ValorIPI)
    VALUES (1, 5102, 0.68, 0.90, 0, '000', '', 18, 0, 5.00, 5.00, 5.00, '01', '01', 1.65, 0.08, 7.60, 0.38, 0)
INSERT INTO fiNotaFiscalItemImposto (IdNotaFiscalItemImposto, IdCFOP, AliqImpConsFederal, AliqImpConsEstadual, AliqImpConsMunicipal,
    CstICMS, CstCSOSN, AliqICMS, PercReducaoBaseICMS, ValorBaseICMS, ValorBasePIS, ValorBaseCOFINS, CstPIS, CstCOFINS, AliqPIS, ValorPIS,
    AliqCOFINS, ValorCOFINS, ValorIPI)
    VALUES (2, 5102, 3.53, 4.64, 0, '000', '', 18, 0, 25.80, 25.80, 25.80, '01', '01', 1.65, 0.43, 7.60, 1.96, 0)
INSERT INTO fiNotaFiscalPagamento (IdNotaFiscal, NumParcela, CodigoFormaPagto, Valor) VALUES (1001, 1, 1, 10.80)
INSERT INTO fiNotaFiscalPagamento (IdNotaFiscal, NumParcela, CodigoFormaPagto, Valor) VALUES (1001, 2, 3, 20.00)
INSERT INTO fiNotaFiscalObservacao (IdNotaFiscal, IdTipoObs, Observacao) VALUES (1001, 4, 'Cliente: OFICINA MECÂNICA ESTRELA LTDA')
GO
