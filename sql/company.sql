-- Company database (Verba<Codigo>) of the SQL Server stand-in (stubs/SqlServer), in SQLite's
-- dialect: the tables and columns parts 002, 006 and 007 read and write, in their plainest form.
-- Dates the programs print as they come (MovCliente.Data, DadosTransporte.Data_*, ...) are
-- 'yyyy-mm-dd' text; Datasys is a datetime. Load it with
--   mono stubs/SqlServer/bin/Debug/SqlServerStandIn.exe load <data folder> Verba<Codigo> sql/company.sql

create table ParamGeral (
  NumRegisto integer primary key autoincrement,
  Ano int,
  ContribuinteEmpresa varchar(20),
  NomeEmpresa varchar(100),
  CambioDef varchar(3),
  RegistoComercial varchar(100),
  MoradaEmpresa varchar(100),
  CodPostEmpresa varchar(20),
  LocalidadeEmpresa varchar(50),
  PaisEmpresa varchar(3),
  EMail_SMTPFrom varchar(100),
  CapitalSocial varchar(50),
  Saft_IvaIseRegiao varchar(10),
  LoteRef0 varchar(50),
  LoteRef1 varchar(50),
  Email varchar(100),
  DesignaComercial varchar(100),
  Saft_ProductDescriptionDefault varchar(100),
  Telefone varchar(20),
  EmailEmpresa varchar(100),
  DesignaComercialEmpresa varchar(100),
  DescricaoProdutoVaziaEmpresa varchar(100),
  TelefoneEmpresa varchar(20)
);

create table TabSituacao (
  Codigo varchar(3),
  Descricao varchar(50),
  Movimenta smallint
);

create table TabTipoMov (
  Codigo varchar(3),
  Descricao varchar(50),
  Situacao varchar(3),
  Modulo varchar(3),
  Recibo smallint,
  AutoFacturacao smallint,
  TipoMovClassifica varchar(3),
  Adiantamento varchar(3)
);

create table ObbeRix (
  NumRegisto integer primary key autoincrement,
  APIKey varchar(40),
  UtilConfig varchar(10),
  ClienteTemplate varchar(10),
  ProdutoTemplate varchar(15),
  ActivaClientes smallint,
  ActivaProdutos smallint,
  Invoice varchar(3),
  InvoiceReceipt varchar(3),
  SimplifiedInvoice varchar(3),
  CreditNote varchar(3),
  DebitNote varchar(3),
  Transport varchar(3),
  Shipping varchar(3),
  Devolution varchar(3),
  Quote varchar(3),
  Proforma varchar(3),
  Payment varchar(3),
  InvoiceAct smallint,
  InvoiceReceiptAct smallint,
  SimplifiedInvoiceAct smallint,
  CreditNoteAct smallint,
  DebitNoteAct smallint,
  TransportAct smallint,
  ShippingAct smallint,
  DevolutionAct smallint,
  QuoteAct smallint,
  ProformaAct smallint,
  PaymentAct smallint,
  ValidaCliContrib smallint,
  ConsultaCli smallint
);

create table Actualiza (
  Versao varchar(12)
);

create table Clientes (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(10),
  Descricao varchar(100),
  Telefone varchar(20),
  Fax varchar(20),
  Contacto varchar(50),
  MotivoRetencao varchar(100)
);

create table Produtos (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(15),
  Descricao varchar(100),
  Saft_EAN varchar(20),
  ControlaDataValidade_Fabrico smallint
);

create table Utilizador (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(10),
  Login varchar(50)
);

create table ECU4_Sign_Documentos (
  NumRegisto integer primary key autoincrement,
  SignProvider int,
  Eliminado int,
  OpcaoID varchar(10),
  Entidade_Cod varchar(20),
  Entidade_Desc varchar(100),
  Entidade_Tipo varchar(1),
  Doc_Tipo varchar(10),
  Doc_Numero varchar(20),
  Doc_Data varchar(10),
  NumDocAT varchar(30),
  DescricaoGeral text,
  Emails varchar(500),
  Utilizador varchar(50),
  Datasys datetime,
  Zip int,
  Bin varbinary,
  Filename varchar(260)
);

create table eInv_Config (
  NumRegisto integer primary key autoincrement,
  TipoMoradaNotaCredito int
);

create table MovJuros_Taxas (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3),
  Num int,
  Ano int,
  TipoJur varchar(3),
  NumJur int,
  AnoJur int,
  ValorJuro decimal(18,2),
  ValorIS decimal(18,2),
  TaxaIS decimal(5,2),
  IncidenciaIS decimal(18,2),
  VerbaCodigo varchar(10),
  VerbaDescricao varchar(100)
);


-- The e-invoice query (002 eInvoicing.7.cs getSQLStatement) and its lookups.

create table eInv_Movimentos (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3),
  Numero int,
  Data varchar(10),
  TermosPagamento varchar(250),
  DataInicial varchar(10),
  DataFinal varchar(10),
  NumContrato varchar(50),
  NumAcordoQuadro varchar(50),
  NumCompromisso varchar(50),
  NumCabimento varchar(50),
  NumRequisicao varchar(50),
  InfoAdicional_Descricao1 varchar(100),
  InfoAdicional_Descricao2 varchar(100),
  InfoAdicional_Descricao3 varchar(100),
  InfoAdicional_Descricao4 varchar(100),
  InfoAdicional_Valor1 varchar(100),
  InfoAdicional_Valor2 varchar(100),
  InfoAdicional_Valor3 varchar(100),
  InfoAdicional_Valor4 varchar(100),
  MontantePrePago decimal(18,2),
  TipoPaga varchar(10),
  TipoPaga_IBAN varchar(50),
  TipoPaga_SWIFT varchar(20),
  TipoPaga_NomeTitCart varchar(100),
  TipoPaga_ContaPrinc varchar(50),
  TipoPaga_TipoCartao varchar(20),
  TipoPaga_NumMandato varchar(50),
  TipoPaga_ContaDebitar varchar(50),
  TipoPaga_IDConta varchar(50),
  CodigoComprador varchar(50),
  LocalEntregaGLN varchar(50),
  ObsFixaFAC varchar(250),
  ObsFixaND varchar(250),
  ObsFixaNC varchar(250),
  Ref_Encomenda text,
  Ref_Fatura text,
  Ref_NotaCredito text,
  Ref_NotaDebito text,
  Ref_OrdemVenda varchar(50),
  RepLegFor_Nome varchar(100),
  RepLegFor_Contrib varchar(20),
  RepLegFor_Morada1 varchar(100),
  RepLegFor_Morada2 varchar(100),
  RepLegFor_Morada3 varchar(100),
  RepLegFor_CodPost varchar(20),
  RepLegFor_Distrito varchar(50),
  RepLegFor_Pais varchar(3),
  Recebe_Id varchar(50),
  Recebe_Nome varchar(100),
  Recebe_RegConserv varchar(100),
  RefAvisoEnvio varchar(50),
  NumAvisoRecRef varchar(50),
  PeriodoFactura varchar(50),
  Email varchar(100)
);

create table MovCliente (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3),
  Numero int,
  Ano int,
  Data varchar(10),
  DataVenc varchar(10),
  Codigo varchar(10),
  Modulo varchar(3),
  NumDocAT varchar(60),
  QRCode varchar(500),
  ATCUD varchar(100),
  TipoMovClassifica varchar(3),
  Contribuinte varchar(20),
  Descricao varchar(100),
  Morada varchar(100),
  CodPostal varchar(20),
  Local varchar(50),
  Pais varchar(3),
  Cambio varchar(3),
  ValCambio decimal(18,6),
  FormulaCalcCambioB int,
  CondPag varchar(250),
  PagaComo varchar(3),
  Desconto decimal(18,2),
  Desconto1 decimal(18,2),
  Desconto2 decimal(18,2),
  Desconto3 decimal(18,2),
  Desconto4 decimal(18,2),
  Desconto5 decimal(18,2),
  Desconto6 decimal(18,2),
  Valor decimal(18,2),
  Valor1 decimal(18,2),
  Valor2 decimal(18,2),
  Valor3 decimal(18,2),
  Valor4 decimal(18,2),
  Valor5 decimal(18,2),
  Valor6 decimal(18,2),
  Tabiva1 varchar(3),
  Tabiva2 varchar(3),
  Tabiva3 varchar(3),
  Tabiva4 varchar(3),
  Tabiva5 varchar(3),
  Tabiva6 varchar(3),
  Tabiva1MotivoIse varchar(3),
  Tabiva2MotivoIse varchar(3),
  Tabiva3MotivoIse varchar(3),
  Tabiva4MotivoIse varchar(3),
  Tabiva5MotivoIse varchar(3),
  Tabiva6MotivoIse varchar(3),
  TaxIva1 decimal(5,2),
  TaxIva2 decimal(5,2),
  TaxIva3 decimal(5,2),
  TaxIva4 decimal(5,2),
  TaxIva5 decimal(5,2),
  TaxIva6 decimal(5,2),
  ValIva1 decimal(18,2),
  ValIva2 decimal(18,2),
  ValIva3 decimal(18,2),
  ValIva4 decimal(18,2),
  ValIva5 decimal(18,2),
  ValIva6 decimal(18,2),
  Iva decimal(18,2),
  IncidIRS decimal(18,2),
  TipoRetencao varchar(3),
  ValorIRS decimal(18,2),
  TotalDoc decimal(18,2),
  Observa text,
  DescontoFinanceiro decimal(18,2),
  DescontoFinanceiroPerc decimal(5,2),
  ImpSelo decimal(18,2),
  NotaCertificacao varchar(100),
  Hash varchar(200),
  ReferenciaMB varchar(20),
  Armazem varchar(3)
);

create table MovProduto (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3),
  Numero int,
  Ano int,
  Identifica int,
  Codigo varchar(15),
  Descricao varchar(250),
  QuantNormal decimal(18,4),
  Preco decimal(18,4),
  Unidade varchar(3),
  ValorIliq decimal(18,2),
  TotalDesconto decimal(18,2),
  DescontoPer1 decimal(5,2),
  DescontoPer2 decimal(5,2),
  DescontoPer3 decimal(5,2),
  ValDesconto1 decimal(18,2),
  ValDesconto2 decimal(18,2),
  ValDesconto3 decimal(18,2),
  DescontoPerGeral decimal(5,2),
  ValDescontoGeral decimal(18,2),
  ObsLinha text,
  IvaTabela varchar(3),
  IvaTaxa decimal(5,2),
  ValorIva decimal(18,2),
  DataDisposicao varchar(10),
  Lote varchar(20),
  DataFabrico varchar(10),
  DataValidade varchar(10),
  RefDtValidade varchar(10),
  Ref0 varchar(50),
  Ref1 varchar(50)
);

create table MovProdutoOutrosDados (
  NumRegisto integer primary key autoincrement,
  IdentificaMP int,
  Saft_SerialNumber varchar(100)
);

create table ImpostosMovProduto (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3),
  Numero int,
  Ano int,
  Identifica int,
  CodigoImposto varchar(10),
  Imposto decimal(18,2),
  ValorIVA decimal(18,2),
  TabIVA varchar(3),
  ValorUnitario decimal(18,4),
  Factor1 decimal(18,4),
  Factor2 decimal(18,4),
  Factor3 decimal(18,4),
  MotivoIseIva varchar(3)
);

create table ImpostosMovTerceiro (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3),
  Numero int,
  Ano int,
  Imposto decimal(18,2),
  TabIVA1 varchar(3),
  TabIVA2 varchar(3),
  TabIVA3 varchar(3),
  TabIVA4 varchar(3),
  TabIVA5 varchar(3),
  TabIVA6 varchar(3)
);

create table ImpostosConfig (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(10),
  Descricao varchar(100)
);

create table DadosTransporte (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3),
  Numero int,
  Ano int,
  Data_Inicio varchar(10),
  Data_Fim varchar(10),
  Hora_Fim varchar(5),
  Data_Entrega varchar(10),
  Descarga_Morada varchar(100),
  Descarga_Localidade varchar(50),
  Descarga_CodPostal varchar(50),
  Descarga_Distrito varchar(50),
  Descarga_Pais varchar(50),
  Descarga_EntregaID varchar(50),
  Carga_Morada varchar(100),
  Carga_Localidade varchar(50),
  Carga_CodPostal varchar(50),
  Carga_Distrito varchar(50),
  Carga_Pais varchar(50),
  Carga_EntregaID varchar(50)
);

create table TabPais (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(3),
  Descricao varchar(50)
);

create table v_TabPostal (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(20),
  Descricao varchar(50)
);

create table TabIva (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(3),
  Descricao varchar(50),
  Saft_TaxCountryRegion varchar(5),
  Saft_TaxCode varchar(3),
  Taxa decimal(5,2)
);

create table TabMotivosIseIva (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(3),
  MotivoOficial varchar(10),
  Mencao varchar(250)
);

create table Cambios (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(3),
  Descricao varchar(50),
  ISO4217 varchar(3)
);

create table TabUnidades (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(3),
  Descricao varchar(50),
  CUMECI varchar(5)
);

create table PagaComo (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(3),
  Descricao varchar(50),
  ClassificaSaft varchar(5)
);

create table Armazens (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(3),
  Descricao varchar(50),
  ClassificacaoIvaIsento varchar(10)
);

create table ConfigSibs (
  NumRegisto integer primary key autoincrement,
  Entidade varchar(10)
);

create table ECU4_EPagamentos_Transactions (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3),
  Numero int,
  Ano int,
  Referencia_MB varchar(20),
  Entidade_MB varchar(10)
);
