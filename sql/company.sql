-- Company database (Verba<Codigo>) of the SQL Server stand-in (stubs/SqlServer), in SQLite's
-- dialect: the tables and columns parts 002, 006 and 007 read and write, in their plainest form.
-- Dates the programs print as they come (MovCliente.Data, DadosTransporte.Data_*, ...) are
-- 'yyyy-mm-dd' text; Datasys is a datetime. Text compares without case (collate nocase), as the
-- server's CI collation does. Load it with
--   mono stubs/SqlServer/bin/Debug/SqlServerStandIn.exe load <data folder> Verba<Codigo> sql/company.sql

create table ParamGeral (
  NumRegisto integer primary key autoincrement,
  Ano int,
  ContribuinteEmpresa varchar(20) collate nocase,
  NomeEmpresa varchar(100) collate nocase,
  CambioDef varchar(3) collate nocase,
  RegistoComercial varchar(100) collate nocase,
  MoradaEmpresa varchar(100) collate nocase,
  CodPostEmpresa varchar(20) collate nocase,
  LocalidadeEmpresa varchar(50) collate nocase,
  PaisEmpresa varchar(3) collate nocase,
  EMail_SMTPFrom varchar(100) collate nocase,
  CapitalSocial varchar(50) collate nocase,
  Saft_IvaIseRegiao varchar(10) collate nocase,
  LoteRef0 varchar(50) collate nocase,
  LoteRef1 varchar(50) collate nocase,
  Email varchar(100) collate nocase,
  DesignaComercial varchar(100) collate nocase,
  Saft_ProductDescriptionDefault varchar(100) collate nocase,
  Telefone varchar(20) collate nocase,
  EmailEmpresa varchar(100) collate nocase,
  DesignaComercialEmpresa varchar(100) collate nocase,
  DescricaoProdutoVaziaEmpresa varchar(100) collate nocase,
  TelefoneEmpresa varchar(20) collate nocase
);

create table TabSituacao (
  Codigo varchar(3) collate nocase,
  Descricao varchar(50) collate nocase,
  Movimenta smallint
);

create table TabTipoMov (
  Codigo varchar(3) collate nocase,
  Descricao varchar(50) collate nocase,
  Situacao varchar(3) collate nocase,
  Modulo varchar(3) collate nocase,
  Recibo smallint,
  AutoFacturacao smallint,
  TipoMovClassifica varchar(3) collate nocase,
  Adiantamento varchar(3) collate nocase
);

create table ObbeRix (
  NumRegisto integer primary key autoincrement,
  APIKey varchar(40) collate nocase,
  UtilConfig varchar(10) collate nocase,
  ClienteTemplate varchar(10) collate nocase,
  ProdutoTemplate varchar(15) collate nocase,
  ActivaClientes smallint,
  ActivaProdutos smallint,
  Invoice varchar(3) collate nocase,
  InvoiceReceipt varchar(3) collate nocase,
  SimplifiedInvoice varchar(3) collate nocase,
  CreditNote varchar(3) collate nocase,
  DebitNote varchar(3) collate nocase,
  Transport varchar(3) collate nocase,
  Shipping varchar(3) collate nocase,
  Devolution varchar(3) collate nocase,
  Quote varchar(3) collate nocase,
  Proforma varchar(3) collate nocase,
  Payment varchar(3) collate nocase,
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
  Versao varchar(12) collate nocase
);

create table Clientes (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(10) collate nocase,
  Descricao varchar(100) collate nocase,
  Telefone varchar(20) collate nocase,
  Fax varchar(20) collate nocase,
  Contacto varchar(50) collate nocase,
  MotivoRetencao varchar(100) collate nocase
);

create table Produtos (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(15) collate nocase,
  Descricao varchar(100) collate nocase,
  Saft_EAN varchar(20) collate nocase,
  ControlaDataValidade_Fabrico smallint
);

create table Utilizador (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(10) collate nocase,
  Login varchar(50) collate nocase
);

create table ECU4_Sign_Documentos (
  NumRegisto integer primary key autoincrement,
  SignProvider int,
  Eliminado int,
  OpcaoID varchar(10) collate nocase,
  Entidade_Cod varchar(20) collate nocase,
  Entidade_Desc varchar(100) collate nocase,
  Entidade_Tipo varchar(1) collate nocase,
  Doc_Tipo varchar(10) collate nocase,
  Doc_Numero varchar(20) collate nocase,
  Doc_Data varchar(10) collate nocase,
  NumDocAT varchar(30) collate nocase,
  DescricaoGeral text collate nocase,
  Emails varchar(500) collate nocase,
  Utilizador varchar(50) collate nocase,
  Datasys datetime,
  Zip int,
  Bin varbinary,
  Filename varchar(260) collate nocase
);

-- Signing settings of cSign (002): the row with an empty OpcaoID holds the company's
-- certificate; each other row, one document option's stamp (Configura).
create table ECU4_Sign_Settings (
  NumRegisto integer primary key autoincrement,
  OpcaoID varchar(10) collate nocase,
  AppID varchar(20) collate nocase,
  Descricao varchar(100) collate nocase,
  Assina bit,
  Carimbo bit,
  Carimbo_X int,
  Carimbo_Y int,
  Carimbo_Imprime bit,
  PFX varbinary,
  PFX_Pwd varchar(100) collate nocase,
  PFX_Reason varchar(100) collate nocase,
  PFX_Location varchar(100) collate nocase
);

create table eInv_Config (
  NumRegisto integer primary key autoincrement,
  TipoMoradaNotaCredito int
);

create table MovJuros_Taxas (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3) collate nocase,
  Num int,
  Ano int,
  TipoJur varchar(3) collate nocase,
  NumJur int,
  AnoJur int,
  ValorJuro decimal(18,2),
  ValorIS decimal(18,2),
  TaxaIS decimal(5,2),
  IncidenciaIS decimal(18,2),
  VerbaCodigo varchar(10) collate nocase,
  VerbaDescricao varchar(100) collate nocase
);


-- The e-invoice query (002 eInvoicing.SQLStatement.cs getSQLStatement) and its lookups.

create table eInv_Movimentos (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3) collate nocase,
  Numero int,
  Data varchar(10) collate nocase,
  TermosPagamento varchar(250) collate nocase,
  DataInicial varchar(10) collate nocase,
  DataFinal varchar(10) collate nocase,
  NumContrato varchar(50) collate nocase,
  NumAcordoQuadro varchar(50) collate nocase,
  NumCompromisso varchar(50) collate nocase,
  NumCabimento varchar(50) collate nocase,
  NumRequisicao varchar(50) collate nocase,
  InfoAdicional_Descricao1 varchar(100) collate nocase,
  InfoAdicional_Descricao2 varchar(100) collate nocase,
  InfoAdicional_Descricao3 varchar(100) collate nocase,
  InfoAdicional_Descricao4 varchar(100) collate nocase,
  InfoAdicional_Valor1 varchar(100) collate nocase,
  InfoAdicional_Valor2 varchar(100) collate nocase,
  InfoAdicional_Valor3 varchar(100) collate nocase,
  InfoAdicional_Valor4 varchar(100) collate nocase,
  MontantePrePago decimal(18,2),
  TipoPaga varchar(10) collate nocase,
  TipoPaga_IBAN varchar(50) collate nocase,
  TipoPaga_SWIFT varchar(20) collate nocase,
  TipoPaga_NomeTitCart varchar(100) collate nocase,
  TipoPaga_ContaPrinc varchar(50) collate nocase,
  TipoPaga_TipoCartao varchar(20) collate nocase,
  TipoPaga_NumMandato varchar(50) collate nocase,
  TipoPaga_ContaDebitar varchar(50) collate nocase,
  TipoPaga_IDConta varchar(50) collate nocase,
  CodigoComprador varchar(50) collate nocase,
  LocalEntregaGLN varchar(50) collate nocase,
  ObsFixaFAC varchar(250) collate nocase,
  ObsFixaND varchar(250) collate nocase,
  ObsFixaNC varchar(250) collate nocase,
  Ref_Encomenda text collate nocase,
  Ref_Fatura text collate nocase,
  Ref_NotaCredito text collate nocase,
  Ref_NotaDebito text collate nocase,
  Ref_OrdemVenda varchar(50) collate nocase,
  RepLegFor_Nome varchar(100) collate nocase,
  RepLegFor_Contrib varchar(20) collate nocase,
  RepLegFor_Morada1 varchar(100) collate nocase,
  RepLegFor_Morada2 varchar(100) collate nocase,
  RepLegFor_Morada3 varchar(100) collate nocase,
  RepLegFor_CodPost varchar(20) collate nocase,
  RepLegFor_Distrito varchar(50) collate nocase,
  RepLegFor_Pais varchar(3) collate nocase,
  Recebe_Id varchar(50) collate nocase,
  Recebe_Nome varchar(100) collate nocase,
  Recebe_RegConserv varchar(100) collate nocase,
  RefAvisoEnvio varchar(50) collate nocase,
  NumAvisoRecRef varchar(50) collate nocase,
  PeriodoFactura varchar(50) collate nocase,
  Email varchar(100) collate nocase
);

create table MovCliente (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3) collate nocase,
  Numero int,
  Ano int,
  Data varchar(10) collate nocase,
  DataVenc varchar(10) collate nocase,
  Codigo varchar(10) collate nocase,
  Modulo varchar(3) collate nocase,
  NumDocAT varchar(60) collate nocase,
  QRCode varchar(500) collate nocase,
  ATCUD varchar(100) collate nocase,
  TipoMovClassifica varchar(3) collate nocase,
  Contribuinte varchar(20) collate nocase,
  Descricao varchar(100) collate nocase,
  Morada varchar(100) collate nocase,
  CodPostal varchar(20) collate nocase,
  Local varchar(50) collate nocase,
  Pais varchar(3) collate nocase,
  Cambio varchar(3) collate nocase,
  ValCambio decimal(18,6),
  FormulaCalcCambioB int,
  CondPag varchar(250) collate nocase,
  PagaComo varchar(3) collate nocase,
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
  Tabiva1 varchar(3) collate nocase,
  Tabiva2 varchar(3) collate nocase,
  Tabiva3 varchar(3) collate nocase,
  Tabiva4 varchar(3) collate nocase,
  Tabiva5 varchar(3) collate nocase,
  Tabiva6 varchar(3) collate nocase,
  Tabiva1MotivoIse varchar(3) collate nocase,
  Tabiva2MotivoIse varchar(3) collate nocase,
  Tabiva3MotivoIse varchar(3) collate nocase,
  Tabiva4MotivoIse varchar(3) collate nocase,
  Tabiva5MotivoIse varchar(3) collate nocase,
  Tabiva6MotivoIse varchar(3) collate nocase,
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
  TipoRetencao varchar(3) collate nocase,
  ValorIRS decimal(18,2),
  TotalDoc decimal(18,2),
  Observa text collate nocase,
  DescontoFinanceiro decimal(18,2),
  DescontoFinanceiroPerc decimal(5,2),
  ImpSelo decimal(18,2),
  NotaCertificacao varchar(100) collate nocase,
  Hash varchar(200) collate nocase,
  ReferenciaMB varchar(20) collate nocase,
  Armazem varchar(3) collate nocase
);

create table MovProduto (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3) collate nocase,
  Numero int,
  Ano int,
  Identifica varchar(20) collate nocase,
  Codigo varchar(15) collate nocase,
  Descricao varchar(250) collate nocase,
  QuantNormal decimal(18,4),
  Preco decimal(18,4),
  Unidade varchar(3) collate nocase,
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
  ObsLinha text collate nocase,
  IvaTabela varchar(3) collate nocase,
  IvaTaxa decimal(5,2),
  ValorIva decimal(18,2),
  DataDisposicao varchar(10) collate nocase,
  Lote varchar(20) collate nocase,
  DataFabrico varchar(10) collate nocase,
  DataValidade varchar(10) collate nocase,
  RefDtValidade varchar(10) collate nocase,
  Ref0 varchar(50) collate nocase,
  Ref1 varchar(50) collate nocase
);

create table MovProdutoOutrosDados (
  NumRegisto integer primary key autoincrement,
  IdentificaMP varchar(20) collate nocase,
  Saft_SerialNumber varchar(100) collate nocase
);

create table ImpostosMovProduto (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3) collate nocase,
  Numero int,
  Ano int,
  Identifica varchar(20) collate nocase,
  CodigoImposto varchar(10) collate nocase,
  Imposto decimal(18,2),
  ValorIVA decimal(18,2),
  TabIVA varchar(3) collate nocase,
  ValorUnitario decimal(18,4),
  Factor1 decimal(18,4),
  Factor2 decimal(18,4),
  Factor3 decimal(18,4),
  MotivoIseIva varchar(3) collate nocase
);

create table ImpostosMovTerceiro (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3) collate nocase,
  Numero int,
  Ano int,
  Imposto decimal(18,2),
  TabIVA1 varchar(3) collate nocase,
  TabIVA2 varchar(3) collate nocase,
  TabIVA3 varchar(3) collate nocase,
  TabIVA4 varchar(3) collate nocase,
  TabIVA5 varchar(3) collate nocase,
  TabIVA6 varchar(3) collate nocase
);

create table ImpostosConfig (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(10) collate nocase,
  Descricao varchar(100) collate nocase
);

create table DadosTransporte (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3) collate nocase,
  Numero int,
  Ano int,
  Data_Inicio varchar(10) collate nocase,
  Data_Fim varchar(10) collate nocase,
  Hora_Fim varchar(5) collate nocase,
  Data_Entrega varchar(10) collate nocase,
  Descarga_Morada varchar(100) collate nocase,
  Descarga_Localidade varchar(50) collate nocase,
  Descarga_CodPostal varchar(50) collate nocase,
  Descarga_Distrito varchar(50) collate nocase,
  Descarga_Pais varchar(50) collate nocase,
  Descarga_EntregaID varchar(50) collate nocase,
  Carga_Morada varchar(100) collate nocase,
  Carga_Localidade varchar(50) collate nocase,
  Carga_CodPostal varchar(50) collate nocase,
  Carga_Distrito varchar(50) collate nocase,
  Carga_Pais varchar(50) collate nocase,
  Carga_EntregaID varchar(50) collate nocase
);

create table TabPais (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(3) collate nocase,
  Descricao varchar(50) collate nocase
);

create table v_TabPostal (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(20) collate nocase,
  Descricao varchar(50) collate nocase
);

create table TabIva (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(3) collate nocase,
  Descricao varchar(50) collate nocase,
  Saft_TaxCountryRegion varchar(5) collate nocase,
  Saft_TaxCode varchar(3) collate nocase,
  Taxa decimal(5,2)
);

create table TabMotivosIseIva (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(3) collate nocase,
  MotivoOficial varchar(10) collate nocase,
  Mencao varchar(250) collate nocase
);

create table Cambios (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(3) collate nocase,
  Descricao varchar(50) collate nocase,
  ISO4217 varchar(3) collate nocase
);

create table TabUnidades (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(3) collate nocase,
  Descricao varchar(50) collate nocase,
  CUMECI varchar(5) collate nocase
);

create table PagaComo (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(3) collate nocase,
  Descricao varchar(50) collate nocase,
  ClassificaSaft varchar(5) collate nocase
);

create table Armazens (
  NumRegisto integer primary key autoincrement,
  Codigo varchar(3) collate nocase,
  Descricao varchar(50) collate nocase,
  ClassificacaoIvaIsento varchar(10) collate nocase
);

create table ConfigSibs (
  NumRegisto integer primary key autoincrement,
  Entidade varchar(10) collate nocase
);

create table ECU4_EPagamentos_Transactions (
  NumRegisto integer primary key autoincrement,
  Tipo varchar(3) collate nocase,
  Numero int,
  Ano int,
  Referencia_MB varchar(20) collate nocase,
  Entidade_MB varchar(10) collate nocase
);
