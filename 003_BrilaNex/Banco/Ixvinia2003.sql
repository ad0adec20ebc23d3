-- Ixvinia 2003 (SQL Server): the ERP tables BrilaNex reads and writes, the procedure AtualizarCupomFiscal
-- and seed data for company 1 (Entidades 'M000001'), two customers and one invoice of two items paid two ways.
-- The SAT tables (SatTransacoes, SatImpressao, SatConfiguracoes) are created by the program (ObGestor.verificaTabelasconf).
CREATE TABLE Cidades (
    Codigo int NOT NULL PRIMARY KEY,
    Nome varchar(60) NOT NULL,
    DDD int NULL,
    CodEstado char(2) NULL,
    CodIBGE int NULL,
    CodPais int NULL
)
GO
CREATE TABLE Estados (
    CodOrigem char(2) NOT NULL,
    CodDestino char(2) NOT NULL,
    NumInscricaoSub varchar(20) NULL,
    PRIMARY KEY (CodOrigem, CodDestino)
)
GO
CREATE TABLE EstadosEmpresa (
    Empresa int NOT NULL,
    CodDestino char(2) NOT NULL,
    NumInscricaoSub varchar(20) NULL,
    PRIMARY KEY (Empresa, CodDestino)
)
GO
CREATE TABLE Entidades (
    Codigo varchar(7) NOT NULL PRIMARY KEY,
    NumCNPJ numeric(14, 0) NULL,
    RazaoSocial varchar(60) NULL,
    NomeFantasia varchar(60) NULL,
    NumInscricao varchar(20) NULL,
    NumInscricaoMunicipal varchar(20) NULL,
    TipoPessoa char(1) NULL,
    TipoIndicadorIE int NULL,
    NumSuframa varchar(9) NULL,
    Telefone1 varchar(20) NULL,
    CodDescricaoProduto int NULL,
    Logradouro varchar(60) NULL,
    Endereco varchar(60) NULL,
    NumeroEndereco varchar(10) NULL,
    Complemento varchar(60) NULL,
    Bairro varchar(60) NULL,
    CEP varchar(8) NULL,
    CodCidade int NULL,
    EnderecoEntrega varchar(60) NULL,
    BairroEntrega varchar(60) NULL,
    ComplementoEntrega varchar(60) NULL,
    CodCidadeEntrega int NULL,
    EnderecoCob varchar(60) NULL,
    BairroCob varchar(60) NULL,
    ComplementoCobranca varchar(60) NULL,
    CepCob varchar(8) NULL,
    CodCidadeCob int NULL
)
GO
CREATE TABLE Usuarios (
    Codigo int NOT NULL PRIMARY KEY,
    Empresa int NOT NULL,
    Nome varchar(60) NULL,
    Apelido varchar(15) NULL
)
GO
CREATE TABLE Produtos (
    Codigo int NOT NULL PRIMARY KEY,
    Descricao varchar(120) NULL,
    Origem int NULL,
    NumFabricante varchar(20) NULL
)
GO
CREATE TABLE ClassFiscais (
    Codigo int NOT NULL PRIMARY KEY,
    NumClassificacao varchar(10) NULL,
    CEST varchar(7) NULL
)
GO
CREATE TABLE FormaPagamento (
    Codigo int NOT NULL PRIMARY KEY,
    Nome varchar(40) NULL,
    FormaPagamentoSAT int NULL
)
GO
CREATE TABLE CondPagto (
    Codigo int NOT NULL PRIMARY KEY,
    Nome varchar(40) NULL,
    FlagAVista int NULL,
    CodFormaPagamento int NULL
)
GO
CREATE TABLE EquipamentoECF (
    Empresa int NOT NULL,
    NumEquipamento int NOT NULL,
    NumSerieECF varchar(20) NULL,
    TipoEquipamento int NULL,
    FlagTipoRecebimento int NULL,
    PRIMARY KEY (Empresa, NumEquipamento)
)
GO
CREATE TABLE NotasFiscais (
    Empresa int NOT NULL,
    TipoControle int NOT NULL,
    CodControle int NOT NULL,
    DataMovimento datetime NULL,
    CodEntidade varchar(7) NULL,
    CodUsuarioFat int NULL,
    CodCondPagto int NULL,
    ValorFrete numeric(12, 2) NULL,
    ValorSeguro numeric(12, 2) NULL,
    ValorDespesas numeric(12, 2) NULL,
    ValorTotal numeric(12, 2) NULL,
    Especie varchar(5) NULL,
    Modelo varchar(2) NULL,
    NumCupom int NULL,
    NumEquipamentoCF varchar(20) NULL,
    StatusImpCupom int NOT NULL DEFAULT 0,
    StatusImpNota int NOT NULL DEFAULT 0,
    FlagCancelada int NOT NULL DEFAULT 0,
    CampoChaveSat varchar(10) NULL,
    ChaveAcessoSat varchar(44) NULL,
    PRIMARY KEY (Empresa, TipoControle, CodControle)
)
GO
CREATE INDEX notasfiscais8 ON NotasFiscais (Empresa, TipoControle, StatusImpCupom, DataMovimento)
GO
CREATE TABLE ObsNotasFiscais (
    Empresa int NOT NULL,
    TipoControle int NOT NULL,
    CodControle int NOT NULL,
    TipoObs int NOT NULL,
    Observacao varchar(200) NULL
)
GO
CREATE TABLE Pedidos (
    Empresa int NOT NULL,
    TipoControle int NOT NULL,
    CodControle int NOT NULL,
    EnderecoEntrega varchar(60) NULL,
    BairroEntrega varchar(60) NULL,
    CodCidadeEntrega int NULL,
    PRIMARY KEY (Empresa, TipoControle, CodControle)
)
GO
CREATE TABLE MovEstoque (
    Empresa int NOT NULL,
    NumLancamento int NOT NULL,
    TipoControle int NOT NULL,
    CodControle int NOT NULL,
    CodProduto int NOT NULL,
    Descricao varchar(120) NULL,
    NumCFOP varchar(5) NULL,
    Unidade varchar(6) NULL,
    QuantAtendida numeric(12, 4) NULL,
    ValorUnitario numeric(12, 4) NULL,
    ValorTotal numeric(12, 2) NULL,
    AliqICM numeric(5, 2) NULL,
    ValorBaseICM numeric(12, 2) NULL,
    CodClassFiscal int NULL,
    PRIMARY KEY (Empresa, NumLancamento)
)
GO
CREATE TABLE MovEstoqueImposto (
    Empresa int NOT NULL,
    NumLancamento int NOT NULL,
    AliqAproxFederal numeric(12, 2) NULL,
    AliqAproxEstadual numeric(12, 2) NULL,
    AliqAproxMunicipal numeric(12, 2) NULL,
    ValorDesconto numeric(12, 2) NULL,
    ValorFrete numeric(12, 2) NULL,
    ValorSeguro numeric(12, 2) NULL,
    ValorDespesas numeric(12, 2) NULL,
    NumCstICM varchar(3) NULL,
    NumCsosn varchar(3) NULL,
    PerReducaoICM numeric(5, 2) NULL,
    ValorBasePisCofins numeric(12, 2) NULL,
    NumCstPISCOFINS varchar(2) NULL,
    AliqPIS numeric(7, 4) NULL,
    ValorPIS numeric(12, 2) NULL,
    AliqCOFINS numeric(7, 4) NULL,
    ValorCOFINS numeric(12, 2) NULL,
    ValorIPI numeric(12, 2) NULL,
    PRIMARY KEY (Empresa, NumLancamento)
)
GO
CREATE TABLE Duplicatas (
    Empresa int NOT NULL,
    TipoControle int NOT NULL,
    CodControle int NOT NULL,
    NumDuplicata int NOT NULL,
    CodCondPagto int NULL,
    ValorDuplicata numeric(12, 2) NULL,
    DataVencimento datetime NULL,
    NumCupom int NULL,
    PRIMARY KEY (Empresa, TipoControle, CodControle, NumDuplicata)
)
GO
-- Called by BrilaNex once the SAT has issued the coupon of an invoice: the coupon number and the SAT serial go
-- into the invoice and its installments.
CREATE PROCEDURE AtualizarCupomFiscal
    @Empresa int,
    @TipoControle int,
    @CodControle int,
    @NumCupom varchar(10),
    @NumSerieSAT varchar(20)
AS
BEGIN
    UPDATE NotasFiscais SET NumCupom = @NumCupom, NumEquipamentoCF = @NumSerieSAT
     WHERE Empresa = @Empresa AND TipoControle = @TipoControle AND CodControle = @CodControle
    UPDATE Duplicatas SET NumCupom = @NumCupom
     WHERE Empresa = @Empresa AND TipoControle = @TipoControle AND CodControle = @CodControle
END
GO

INSERT INTO Cidades (Codigo, Nome, DDD, CodEstado, CodIBGE, CodPais) VALUES (1, 'RIBEIRÃO PRETO', 16, 'SP', 3543402, 1058)
INSERT INTO Cidades (Codigo, Nome, DDD, CodEstado, CodIBGE, CodPais) VALUES (2, 'SÃO PAULO', 11, 'SP', 3550308, 1058)
INSERT INTO Entidades (Codigo, NumCNPJ, RazaoSocial, NomeFantasia, NumInscricao, NumInscricaoMunicipal, TipoPessoa, TipoIndicadorIE,
    Telefone1, CodDescricaoProduto, Logradouro, Endereco, NumeroEndereco, Complemento, Bairro, CEP, CodCidade)
    VALUES ('M000001', 14200166000166, 'BRILA COMERCIO DE FERRAGENS LTDA', 'BRILA FERRAGENS', '111.111.111.111', '123123', 'J', 1,
    '(16) 3610-0000', 0, 'RUA TIBIRIÇÁ', 'RUA TIBIRIÇÁ, 1000', '1000', '', 'CENTRO', '14010090', 1)
INSERT INTO Entidades (Codigo, NumCNPJ, RazaoSocial, NomeFantasia, NumInscricao, TipoPessoa, TipoIndicadorIE, Telefone1,
    Logradouro, Endereco, NumeroEndereco, Complemento, Bairro, CEP, CodCidade, EnderecoEntrega, BairroEntrega, ComplementoEntrega, CodCidadeEntrega)
    VALUES ('C000001', 11222333000181, 'OFICINA MECÂNICA ESTRELA LTDA', 'OFICINA ESTRELA', '222333444555', 'J', 1, '(11) 3333-4444',
    'AVENIDA PAULISTA', 'AVENIDA PAULISTA, 500', '500', 'SALA 12', 'BELA VISTA', '01310100', 2, 'RUA AUGUSTA, 1500', 'CONSOLAÇÃO', 'FUNDOS', 2)
INSERT INTO Entidades (Codigo, NumCNPJ, RazaoSocial, TipoPessoa, TipoIndicadorIE, Telefone1, Logradouro, Endereco, NumeroEndereco, Bairro, CEP, CodCidade)
    VALUES ('C000002', 12345678909, 'JOÃO DA SILVA', 'F', 9, '(16) 99999-0000', 'RUA SÃO SEBASTIÃO', 'RUA SÃO SEBASTIÃO, 45', '45', 'CENTRO', '14015040', 1)
INSERT INTO Usuarios (Codigo, Empresa, Nome, Apelido) VALUES (1, 1, 'ADMINISTRADOR', 'ADMIN')
INSERT INTO Usuarios (Codigo, Empresa, Nome, Apelido) VALUES (2, 1, 'MARIA CAIXA', 'MARIA')
INSERT INTO Produtos (Codigo, Descricao, Origem, NumFabricante) VALUES (1001, 'PARAFUSO SEXTAVADO 1/4', 0, 'PS14')
INSERT INTO Produtos (Codigo, Descricao, Origem, NumFabricante) VALUES (1002, 'CHAVE DE FENDA 6MM', 0, '')
INSERT INTO ClassFiscais (Codigo, NumClassificacao, CEST) VALUES (1, '7318.15.00', '1001200')
INSERT INTO ClassFiscais (Codigo, NumClassificacao, CEST) VALUES (2, '8205.40.00', NULL)
INSERT INTO FormaPagamento (Codigo, Nome, FormaPagamentoSAT) VALUES (1, 'DINHEIRO', 1)
INSERT INTO FormaPagamento (Codigo, Nome, FormaPagamentoSAT) VALUES (2, 'CARTÃO DE CRÉDITO', 3)
INSERT INTO CondPagto (Codigo, Nome, FlagAVista, CodFormaPagamento) VALUES (1, 'A VISTA DINHEIRO', 1, 1)
INSERT INTO CondPagto (Codigo, Nome, FlagAVista, CodFormaPagamento) VALUES (2, 'CARTÃO 30 DIAS', 0, 2)
INSERT INTO EquipamentoECF (Empresa, NumEquipamento, NumSerieECF, TipoEquipamento, FlagTipoRecebimento) VALUES (1, 1, '900004019', 2, 1)

-- Invoice 1001 (TipoControle 2), customer C000001, waiting for its coupon (StatusImpCupom 0):
-- 10 x 0.50 + 2 x 12.90 = 30.80, paid 10.80 in cash and 20.00 by credit card.
INSERT INTO NotasFiscais (Empresa, TipoControle, CodControle, DataMovimento, CodEntidade, CodUsuarioFat, CodCondPagto,
    ValorFrete, ValorSeguro, ValorDespesas, ValorTotal, Especie, NumEquipamentoCF, StatusImpCupom, StatusImpNota, FlagCancelada)
    VALUES (1, 2, 1001, GETDATE(), 'C000001', 2, 2, 0, 0, 0, 30.80, 'CF', '900004019', 0, 0, 0)
INSERT INTO MovEstoque (Empresa, NumLancamento, TipoControle, CodControle, CodProduto, Descricao, NumCFOP, Unidade,
    QuantAtendida, ValorUnitario, ValorTotal, AliqICM, ValorBaseICM, CodClassFiscal)
    VALUES (1, 1, 2, 1001, 1001, 'PARAFUSO SEXTAVADO 1/4', '5.102', 'PC', 10, 0.50, 5.00, 18, 5.00, 1)
INSERT INTO MovEstoque (Empresa, NumLancamento, TipoControle, CodControle, CodProduto, Descricao, NumCFOP, Unidade,
    QuantAtendida, ValorUnitario, ValorTotal, AliqICM, ValorBaseICM, CodClassFiscal)
    VALUES (1, 2, 2, 1001, 1002, 'CHAVE DE FENDA 6MM', '5.102', 'UN', 2, 12.90, 25.80, 18, 25.80, 2)
INSERT INTO MovEstoqueImposto (Empresa, NumLancamento, AliqAproxFederal, AliqAproxEstadual, AliqAproxMunicipal, ValorDesconto,
    ValorFrete, ValorSeguro, ValorDespesas, NumCstICM, NumCsosn, PerReducaoICM, ValorBasePisCofins, NumCstPISCOFINS, AliqPIS, ValorPIS,
    AliqCOFINS, ValorCOFINS, ValorIPI)
    VALUES (1, 1, 0.68, 0.90, 0, 0, 0, 0, 0, '000', '', 0, 5.00, '01', 1.65, 0.08, 7.60, 0.38, 0)
INSERT INTO MovEstoqueImposto (Empresa, NumLancamento, AliqAproxFederal, AliqAproxEstadual, AliqAproxMunicipal, ValorDesconto,
    ValorFrete, ValorSeguro, ValorDespesas, NumCstICM, NumCsosn, PerReducaoICM, ValorBasePisCofins, NumCstPISCOFINS, AliqPIS, ValorPIS,
    AliqCOFINS, ValorCOFINS, ValorIPI)
    VALUES (1, 2, 3.53, 4.64, 0, 0, 0, 0, 0, '000', '', 0, 25.80, '01', 1.65, 0.43, 7.60, 1.96, 0)
INSERT INTO Duplicatas (Empresa, TipoControle, CodControle, NumDuplicata, CodCondPagto, ValorDuplicata, DataVencimento)
    VALUES (1, 2, 1001, 1, 1, 10.80, GETDATE())
INSERT INTO Duplicatas (Empresa, TipoControle, CodControle, NumDuplicata, CodCondPagto, ValorDuplicata, DataVencimento)
    VALUES (1, 2, 1001, 2, 2, 20.00, GETDATE())
INSERT INTO ObsNotasFiscais (Empresa, TipoControle, CodControle, TipoObs, Observacao) VALUES (1, 2, 1001, 4, 'Cliente: OFICINA MECÂNICA ESTRELA LTDA')
INSERT INTO Pedidos (Empresa, TipoControle, CodControle, EnderecoEntrega, BairroEntrega, CodCidadeEntrega) VALUES (1, 2, 1001, 'RUA AUGUSTA, 1500', 'CONSOLAÇÃO', 2)
GO
