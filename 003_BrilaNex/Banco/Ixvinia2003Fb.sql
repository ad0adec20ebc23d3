-- Ixvinia 2003 (Firebird 3): the same ERP tables, procedure AtualizarCupomFiscal and seed data as Ixvinia2003.sql,
-- and the SAT tables with their default settings. Loaded by `make fbdb` (003_BrilaNex/Banco/firebird.sh), which
-- creates the database first; Parametros.ini then takes TipoBanco=1.
CREATE TABLE Cidades (
    Codigo integer NOT NULL PRIMARY KEY,
    Nome varchar(60) NOT NULL,
    DDD integer,
    CodEstado char(2),
    CodIBGE integer,
    CodPais integer
);
CREATE TABLE Estados (
    CodOrigem char(2) NOT NULL,
    CodDestino char(2) NOT NULL,
    NumInscricaoSub varchar(20),
    PRIMARY KEY (CodOrigem, CodDestino)
);
CREATE TABLE EstadosEmpresa (
    Empresa integer NOT NULL,
    CodDestino char(2) NOT NULL,
    NumInscricaoSub varchar(20),
    PRIMARY KEY (Empresa, CodDestino)
);
CREATE TABLE Entidades (
    Codigo varchar(7) NOT NULL PRIMARY KEY,
    NumCNPJ numeric(14, 0),
    RazaoSocial varchar(60),
    NomeFantasia varchar(60),
    NumInscricao varchar(20),
    NumInscricaoMunicipal varchar(20),
    TipoPessoa char(1),
    TipoIndicadorIE integer,
    NumSuframa varchar(9),
    Telefone1 varchar(20),
    CodDescricaoProduto integer,
    Logradouro varchar(60),
    Endereco varchar(60),
    NumeroEndereco varchar(10),
    Complemento varchar(60),
    Bairro varchar(60),
    CEP varchar(8),
    CodCidade integer,
    EnderecoEntrega varchar(60),
    BairroEntrega varchar(60),
    ComplementoEntrega varchar(60),
    CodCidadeEntrega integer,
    EnderecoCob varchar(60),
    BairroCob varchar(60),
    ComplementoCobranca varchar(60),
    CepCob varchar(8),
    CodCidadeCob integer
);
CREATE TABLE Usuarios (
    Codigo integer NOT NULL PRIMARY KEY,
    Empresa integer NOT NULL,
    Nome varchar(60),
    Apelido varchar(15)
);
CREATE TABLE Produtos (
    Codigo integer NOT NULL PRIMARY KEY,
    Descricao varchar(120),
    Origem integer,
    NumFabricante varchar(20)
);
CREATE TABLE ClassFiscais (
    Codigo integer NOT NULL PRIMARY KEY,
    NumClassificacao varchar(10),
    CEST varchar(7)
);
CREATE TABLE FormaPagamento (
    Codigo integer NOT NULL PRIMARY KEY,
    Nome varchar(40),
    FormaPagamentoSAT integer
);
CREATE TABLE CondPagto (
    Codigo integer NOT NULL PRIMARY KEY,
    Nome varchar(40),
    FlagAVista integer,
    CodFormaPagamento integer
);
CREATE TABLE EquipamentoECF (
    Empresa integer NOT NULL,
    NumEquipamento integer NOT NULL,
    NumSerieECF varchar(20),
    TipoEquipamento integer,
    FlagTipoRecebimento integer,
    PRIMARY KEY (Empresa, NumEquipamento)
);
CREATE TABLE NotasFiscais (
    Empresa integer NOT NULL,
    TipoControle integer NOT NULL,
    CodControle integer NOT NULL,
    DataMovimento timestamp,
    CodEntidade varchar(7),
    CodUsuarioFat integer,
    CodCondPagto integer,
    ValorFrete numeric(12, 2),
    ValorSeguro numeric(12, 2),
    ValorDespesas numeric(12, 2),
    ValorTotal numeric(12, 2),
    Especie varchar(5),
    Modelo varchar(2),
    NumCupom integer,
    NumEquipamentoCF varchar(20),
    StatusImpCupom integer DEFAULT 0 NOT NULL,
    StatusImpNota integer DEFAULT 0 NOT NULL,
    FlagCancelada integer DEFAULT 0 NOT NULL,
    CampoChaveSat varchar(10),
    ChaveAcessoSat varchar(44),
    PRIMARY KEY (Empresa, TipoControle, CodControle)
);
CREATE INDEX notasfiscais8 ON NotasFiscais (Empresa, TipoControle, StatusImpCupom, DataMovimento);
CREATE TABLE ObsNotasFiscais (
    Empresa integer NOT NULL,
    TipoControle integer NOT NULL,
    CodControle integer NOT NULL,
    TipoObs integer NOT NULL,
    Observacao varchar(200)
);
CREATE TABLE Pedidos (
    Empresa integer NOT NULL,
    TipoControle integer NOT NULL,
    CodControle integer NOT NULL,
    EnderecoEntrega varchar(60),
    BairroEntrega varchar(60),
    CodCidadeEntrega integer,
    PRIMARY KEY (Empresa, TipoControle, CodControle)
);
CREATE TABLE MovEstoque (
    Empresa integer NOT NULL,
    NumLancamento integer NOT NULL,
    TipoControle integer NOT NULL,
    CodControle integer NOT NULL,
    CodProduto integer NOT NULL,
    Descricao varchar(120),
    NumCFOP varchar(5),
    Unidade varchar(6),
    QuantAtendida numeric(12, 4),
    ValorUnitario numeric(12, 4),
    ValorTotal numeric(12, 2),
    AliqICM numeric(5, 2),
    ValorBaseICM numeric(12, 2),
    CodClassFiscal integer,
    PRIMARY KEY (Empresa, NumLancamento)
);
CREATE TABLE MovEstoqueImposto (
    Empresa integer NOT NULL,
    NumLancamento integer NOT NULL,
    AliqAproxFederal numeric(12, 2),
    AliqAproxEstadual numeric(12, 2),
    AliqAproxMunicipal numeric(12, 2),
    ValorDesconto numeric(12, 2),
    ValorFrete numeric(12, 2),
    ValorSeguro numeric(12, 2),
    ValorDespesas numeric(12, 2),
    NumCstICM varchar(3),
    NumCsosn varchar(3),
    PerReducaoICM numeric(5, 2),
    ValorBasePisCofins numeric(12, 2),
    NumCstPISCOFINS varchar(2),
    AliqPIS numeric(7, 4),
    ValorPIS numeric(12, 2),
    AliqCOFINS numeric(7, 4),
    ValorCOFINS numeric(12, 2),
    ValorIPI numeric(12, 2),
    PRIMARY KEY (Empresa, NumLancamento)
);
CREATE TABLE Duplicatas (
    Empresa integer NOT NULL,
    TipoControle integer NOT NULL,
    CodControle integer NOT NULL,
    NumDuplicata integer NOT NULL,
    CodCondPagto integer,
    ValorDuplicata numeric(12, 2),
    DataVencimento timestamp,
    NumCupom integer,
    PRIMARY KEY (Empresa, TipoControle, CodControle, NumDuplicata)
);
-- Called by BrilaNex once the SAT has issued the coupon of an invoice: the coupon number and the SAT serial go
-- into the invoice and its installments.
SET TERM ^ ;
CREATE PROCEDURE AtualizarCupomFiscal (
    Empresa integer,
    TipoControle integer,
    CodControle integer,
    NumCupom varchar(10),
    NumSerieSAT varchar(20))
AS
BEGIN
    UPDATE NotasFiscais SET NumCupom = :NumCupom, NumEquipamentoCF = :NumSerieSAT
     WHERE Empresa = :Empresa AND TipoControle = :TipoControle AND CodControle = :CodControle;
    UPDATE Duplicatas SET NumCupom = :NumCupom
     WHERE Empresa = :Empresa AND TipoControle = :TipoControle AND CodControle = :CodControle;
END^
SET TERM ; ^

-- The SAT tables, which the program creates itself only on SQL Server (ObGestor.verificaTabelasconf), with its
-- default 'SAT' and 'EMITENTE' settings of company 1.
CREATE TABLE SatConfiguracoes (
    IdConfiguracao integer GENERATED BY DEFAULT AS IDENTITY NOT NULL,
    IdEmpresa integer NOT NULL,
    Nome varchar(200),
    Configuracao blob sub_type text
);
CREATE TABLE SatImpressao (
    CodUsuario numeric(5, 0) NOT NULL,
    Empresa numeric(2, 0) NOT NULL,
    Impressora varchar(100) NOT NULL,
    PRIMARY KEY (CodUsuario, Empresa)
);
CREATE TABLE SatTransacoes (
    Identificador integer GENERATED BY DEFAULT AS IDENTITY NOT NULL PRIMARY KEY,
    XmlRequisicao blob sub_type text,
    XmlResposta blob sub_type text,
    Operacao integer NOT NULL,
    Status integer NOT NULL,
    NumeroSessao integer,
    NumeroCupom integer,
    CodControle integer,
    IdEmpresa integer,
    CodigoRetorno varchar(10),
    MensagemRetorno varchar(500),
    CodigoRetornoSEFAZ varchar(10),
    MensagemRetornoSEFAZ varchar(500),
    CodigoProximaEtapa varchar(10),
    MensagemProximaEtapa varchar(500),
    DataHoraCadastro timestamp,
    DataHoraResposta timestamp
);
CREATE INDEX SatTransancao1 ON SatTransacoes (NumeroCupom);
INSERT INTO SatConfiguracoes (IdEmpresa, Nome, Configuracao) VALUES (1, 'SAT', '{"NumeroAtivacao":"12345678","TempoEspera":"1000","SistemaComunicador":2,"BancoIntegracao":"IXVINIA2003","VerificaImpressao":true,"AlertaExecucao":true,"CNPJ_SH":"12345678000195","NomeAplicativo":"SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT","UF":35}');
INSERT INTO SatConfiguracoes (IdEmpresa, Nome, Configuracao) VALUES (1, 'EMITENTE', '{"CNPJ_CLI":"11111111111111","IE":"000052619494","IM":"","RazaoSocial":"Empresa Teste","NomeFantasia":"Empresa Teste Fantasia","Endereco":"Rua de Testes","Cidade":"Ribeirão Preto","Telefone":"(16) 333333-33333","Logo":""}');

INSERT INTO Cidades (Codigo, Nome, DDD, CodEstado, CodIBGE, CodPais) VALUES (1, 'RIBEIRÃO PRETO', 16, 'SP', 3543402, 1058);
INSERT INTO Cidades (Codigo, Nome, DDD, CodEstado, CodIBGE, CodPais) VALUES (2, 'SÃO PAULO', 11, 'SP', 3550308, 1058);
INSERT INTO Entidades (Codigo, NumCNPJ, RazaoSocial, NomeFantasia, NumInscricao, NumInscricaoMunicipal, TipoPessoa, TipoIndicadorIE,
    Telefone1, CodDescricaoProduto, Logradouro, Endereco, NumeroEndereco, Complemento, Bairro, CEP, CodCidade)
    VALUES ('M000001', 14200166000166, 'BRILA COMERCIO DE FERRAGENS LTDA', 'BRILA FERRAGENS', '111.111.111.111', '123123', 'J', 1,
    '(16) 3610-0000', 0, 'RUA TIBIRIÇÁ', 'RUA TIBIRIÇÁ, 1000', '1000', '', 'CENTRO', '14010090', 1);
INSERT INTO Entidades (Codigo, NumCNPJ, RazaoSocial, NomeFantasia, NumInscricao, TipoPessoa, TipoIndicadorIE, Telefone1,
    Logradouro, Endereco, NumeroEndereco, Complemento, Bairro, CEP, CodCidade, EnderecoEntrega, BairroEntrega, ComplementoEntrega, CodCidadeEntrega)
    VALUES ('C000001', 11222333000181, 'OFICINA MECÂNICA ESTRELA LTDA', 'OFICINA ESTRELA', '222333444555', 'J', 1, '(11) 3333-4444',
    'AVENIDA PAULISTA', 'AVENIDA PAULISTA, 500', '500', 'SALA 12', 'BELA VISTA', '01310100', 2, 'RUA AUGUSTA, 1500', 'CONSOLAÇÃO', 'FUNDOS', 2);
INSERT INTO Entidades (Codigo, NumCNPJ, RazaoSocial, TipoPessoa, TipoIndicadorIE, Telefone1, Logradouro, Endereco, NumeroEndereco, Bairro, CEP, CodCidade)
    VALUES ('C000002', 12345678909, 'JOÃO DA SILVA', 'F', 9, '(16) 99999-0000', 'RUA SÃO SEBASTIÃO', 'RUA SÃO SEBASTIÃO, 45', '45', 'CENTRO', '14015040', 1);
INSERT INTO Usuarios (Codigo, Empresa, Nome, Apelido) VALUES (1, 1, 'ADMINISTRADOR', 'ADMIN');
INSERT INTO Usuarios (Codigo, Empresa, Nome, Apelido) VALUES (2, 1, 'MARIA CAIXA', 'MARIA');
INSERT INTO Produtos (Codigo, Descricao, Origem, NumFabricante) VALUES (1001, 'PARAFUSO SEXTAVADO 1/4', 0, 'PS14');
INSERT INTO Produtos (Codigo, Descricao, Origem, NumFabricante) VALUES (1002, 'CHAVE DE FENDA 6MM', 0, '');
INSERT INTO ClassFiscais (Codigo, NumClassificacao, CEST) VALUES (1, '7318.15.00', '1001200');
INSERT INTO ClassFiscais (Codigo, NumClassificacao, CEST) VALUES (2, '8205.40.00', NULL);
INSERT INTO FormaPagamento (Codigo, Nome, FormaPagamentoSAT) VALUES (1, 'DINHEIRO', 1);
INSERT INTO FormaPagamento (Codigo, Nome, FormaPagamentoSAT) VALUES (2, 'CARTÃO DE CRÉDITO', 3);
INSERT INTO CondPagto (Codigo, Nome, FlagAVista, CodFormaPagamento) VALUES (1, 'A VISTA DINHEIRO', 1, 1);
INSERT INTO CondPagto (Codigo, Nome, FlagAVista, CodFormaPagamento) VALUES (2, 'CARTÃO 30 DIAS', 0, 2);
INSERT INTO EquipamentoECF (Empresa, NumEquipamento, NumSerieECF, TipoEquipamento, FlagTipoRecebimento) VALUES (1, 1, '900004019', 2, 1);

-- Invoice 1001 (TipoControle 2), customer C000001, waiting for its coupon (StatusImpCupom 0):
-- 10 x 0.50 + 2 x 12.90 = 30.80, paid 10.80 in cash and 20.00 by credit card.
INSERT INTO NotasFiscais (Empresa, TipoControle, CodControle, DataMovimento, CodEntidade, CodUsuarioFat, CodCondPagto,
    ValorFrete, ValorSeguro, ValorDespesas, ValorTotal, Especie, NumEquipamentoCF, StatusImpCupom, StatusImpNota, FlagCancelada)
    VALUES (1, 2, 1001, CURRENT_TIMESTAMP, 'C000001', 2, 2, 0, 0, 0, 30.80, 'CF', '900004019', 0, 0, 0);
INSERT INTO MovEstoque (Empresa, NumLancamento, TipoControle, CodControle, CodProduto, Descricao, NumCFOP, Unidade,
    QuantAtendida, ValorUnitario, ValorTotal, AliqICM, ValorBaseICM, CodClassFiscal)
    VALUES (1, 1, 2, 1001, 1001, 'PARAFUSO SEXTAVADO 1/4', '5.102', 'PC', 10, 0.50, 5.00, 18, 5.00, 1);
INSERT INTO MovEstoque (Empresa, NumLancamento, TipoControle, CodControle, CodProduto, Descricao, NumCFOP, Unidade,
    QuantAtendida, ValorUnitario, ValorTotal, AliqICM, ValorBaseICM, CodClassFiscal)
    VALUES (1, 2, 2, 1001, 1002, 'CHAVE DE FENDA 6MM', '5.102', 'UN', 2, 12.90, 25.80, 18, 25.80, 2);
INSERT INTO MovEstoqueImposto (Empresa, NumLancamento, AliqAproxFederal, AliqAproxEstadual, AliqAproxMunicipal, ValorDesconto,
    ValorFrete, ValorSeguro, ValorDespesas, NumCstICM, NumCsosn, PerReducaoICM, ValorBasePisCofins, NumCstPISCOFINS, AliqPIS, ValorPIS,
    AliqCOFINS, ValorCOFINS, ValorIPI)
    VALUES (1, 1, 0.68, 0.90, 0, 0, 0, 0, 0, '000', '', 0, 5.00, '01', 1.65, 0.08, 7.60, 0.38, 0);
INSERT INTO MovEstoqueImposto (Empresa, NumLancamento, AliqAproxFederal, AliqAproxEstadual, AliqAproxMunicipal, ValorDesconto,
    ValorFrete, ValorSeguro, ValorDespesas, NumCstICM, NumCsosn, PerReducaoICM, ValorBasePisCofins, NumCstPISCOFINS, AliqPIS, ValorPIS,
    AliqCOFINS, ValorCOFINS, ValorIPI)
    VALUES (1, 2, 3.53, 4.64, 0, 0, 0, 0, 0, '000', '', 0, 25.80, '01', 1.65, 0.43, 7.60, 1.96, 0);
INSERT INTO Duplicatas (Empresa, TipoControle, CodControle, NumDuplicata, CodCondPagto, ValorDuplicata, DataVencimento)
    VALUES (1, 2, 1001, 1, 1, 10.80, CURRENT_TIMESTAMP);
INSERT INTO Duplicatas (Empresa, TipoControle, CodControle, NumDuplicata, CodCondPagto, ValorDuplicata, DataVencimento)
    VALUES (1, 2, 1001, 2, 2, 20.00, CURRENT_TIMESTAMP);
INSERT INTO ObsNotasFiscais (Empresa, TipoControle, CodControle, TipoObs, Observacao) VALUES (1, 2, 1001, 4, 'Cliente: OFICINA MECÂNICA ESTRELA LTDA');
INSERT INTO Pedidos (Empresa, TipoControle, CodControle, EnderecoEntrega, BairroEntrega, CodCidadeEntrega) VALUES (1, 2, 1001, 'RUA AUGUSTA, 1500', 'CONSOLAÇÃO', 2);
COMMIT;
