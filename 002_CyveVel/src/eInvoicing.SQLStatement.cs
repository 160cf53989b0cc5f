/*
 * Builds the text of one SQL Server SELECT that gathers the data for a single electronic invoice.
 * It combines header values from MovCliente and eInv_Movimentos, company data from ParamGeral, and
 * customer, transport and delivery data. It also takes the six header VAT slots with their
 * exemption reasons and one row per document line with its extra taxes. The method only returns
 * the string, and the caller must run it with @tipo, @numero and @ano bound. The class field
 * isVerba picks between two sets of source columns, and the integer argument picks where the
 * delivery address comes from; header columns repeat on every row.
 */
using System;
using System.Windows.Forms;
using System.Web;

using System.Linq;

namespace CyveVel
{
    partial class eInvoicing
    {
        #region comuns

        /// <summary>
        /// Gets the SQL statement.
        /// </summary>
        /// <param name="opcao_de_moradas_carga_descarga_cliente">The opcao_de_moradas_carga_descarga_cliente.</param>
        /// <returns></returns>
        private String getSQLStatement(int opcao_de_moradas_carga_descarga_cliente)
        {
            // The statement is assembled strictly in order: select list, then FROM and joins, then
            // WHERE and ORDER BY. Every select line ends in a comma except the SibsEntidade line
            // just before FROM, so a new column must go above that line or the comma placement
            // must be adjusted.
            System.Text.StringBuilder s = new System.Text.StringBuilder();

            s.AppendLine(" Select ");

            // With isVerba true, the exemption classification is one company-wide ParamGeral
            // value, and lot data comes as RefDtValidade, Ref0 and Ref1 plus the labels LoteRef0
            // and LoteRef1. Otherwise the classification is looked up per warehouse and lot data
            // comes as Lote_Codigo, Lote_DataFabrico, Lote_DataValidade and
            // ControlaDataValidade_Fabrico. The two branches expose different column names, so
            // code reading the result must test the same flag.
            if (isVerba)
            {
                // isnull turns a null value, or a subquery that finds no row, into the empty
                // string.
                s.AppendLine(" isnull((Select  ParamGeral.Saft_IvaIseRegiao from ParamGeral with (nolock)),'') as ClassificacaoIvaIsento, ");

                s.AppendLine(" isnull((Select  ParamGeral.LoteRef0 from ParamGeral with (nolock)),'') as LoteRef0, ");
                s.AppendLine(" isnull((Select  ParamGeral.LoteRef1 from ParamGeral with (nolock)),'') as LoteRef1, ");
                s.AppendLine(" movproduto.RefDtValidade,movproduto.Ref0, movproduto.Ref1, ");
            }
            else
            {
                // The warehouse is taken from the document header, so every line of the document
                // gets the same classification; no matching warehouse gives ''.
                s.AppendLine(" isnull((Select  Armazens.ClassificacaoIvaIsento from Armazens with (nolock) Where Armazens.Codigo=MovCliente.Armazem),'') as ClassificacaoIvaIsento, ");

                s.AppendLine(" isnull(MovProduto.Lote,'') as Lote_Codigo,");
                s.AppendLine(" isnull(MovProduto.DataFabrico,'') as Lote_DataFabrico,");
                s.AppendLine(" isnull(MovProduto.DataValidade,'') as Lote_DataValidade,");
                // A line whose product has no Produtos record, or a null flag, reports 1 here.
                s.AppendLine(" isnull(Produtos.ControlaDataValidade_Fabrico,1) as ControlaDataValidade_Fabrico,");
            }

            // Payment reference and entity come from the left-joined transaction table keyed by
            // type, number and year, and are '' when no transaction exists.
            s.AppendLine(" isnull(ECU4_EPagamentos_Transactions.Referencia_MB,'') as Referencia_MB, ");
            s.AppendLine(" isnull(ECU4_EPagamentos_Transactions.Entidade_MB,'') as Entidade_MB, ");
            s.AppendLine(" isnull(MovProdutoOutrosDados.Saft_SerialNumber,'') as Saft_SerialNumber,");
            s.AppendLine(" isnull(PagaComo.ClassificaSaft,'') as PagaComo_ClassificaSaft,");

            s.AppendLine(" eInv_Movimentos.TermosPagamento as PaymentTermNote, MovCliente.CondPag, ");
            s.AppendLine(" isnull(TabTipoMov.Adiantamento,'') as Adiantamento, ");

            s.AppendLine(" MovCliente.FormulaCalcCambioB, ");
            // Adds the header-level taxes of this document whose six VAT table columns are all
            // empty, giving 0 when there are none. Example: rows of 1.50 and 2.00 with all TabIVA
            // columns '' give 3.50, and a row with TabIVA3 set is left out.
            s.AppendLine(" isnull((Select sum(IMP.Imposto) from  ImpostosMovTerceiro as IMP  Where IMP.Tipo = MovCliente.Tipo and IMP.Numero = MovCliente.Numero and IMP.Ano = MovCliente.Ano  and Imp.TabIVA1='' and Imp.TabIVA2='' and Imp.TabIVA3='' and Imp.TabIVA4='' and Imp.TabIVA5='' and Imp.TabIVA6=''),0) as OutImp_NaoSujIva ,");

            s.AppendLine(" MovCliente.Modulo as MC_Modulo , ");

            // The AT document number is returned as the invoice ID, and CopyIndicator is the
            // constant 0 on every row.
            s.AppendLine(" MovCliente.NumDocAT as ID,");
            s.AppendLine(" 0 as CopyIndicator, MovCliente.Data as Issue_Date, MovCliente.DataVenc as DueDate, ");
            // DocumentCurrencyCode is the ISO 4217 code of the company default currency found
            // through ParamGeral.CambioDef, taken from the first matching row. The ISO4217 column
            // further down is the currency of this document's own MovCliente.Cambio, so the two
            // can differ.
            s.AppendLine(" (Select top 1 Cambios.ISO4217 ");
            s.AppendLine(" from ParamGeral with(nolock) ");
            s.AppendLine(" Inner Join Cambios with(nolock) on Cambios.Codigo = ParamGeral.CambioDef ");
            s.AppendLine(" ) as DocumentCurrencyCode, ");

            s.AppendLine("  ");

            s.AppendLine(" einv_Movimentos.DataInicial as InvoicePeriod_StartDate, ");
            s.AppendLine(" einv_Movimentos.DataFinal as InvoicePeriod_EndDate, ");

            s.AppendLine("  ");

            s.AppendLine(" eInv_Movimentos.NumContrato as ContractDocumentReference, eInv_Movimentos.NumAcordoQuadro as FrameworkAgreementReference, ");
            s.AppendLine(" eInv_Movimentos.NumCompromisso as CommitmentReference, eInv_Movimentos.NumCabimento as AllocationProposalReference, ");
            s.AppendLine(" eInv_Movimentos.NumRequisicao as RequisitionReference, ");
            s.AppendLine(" einv_Movimentos.InfoAdicional_Descricao1 as InfoAdicional_Descricao1, ");
            s.AppendLine(" einv_Movimentos.InfoAdicional_Descricao2 as InfoAdicional_Descricao2, ");
            s.AppendLine(" einv_Movimentos.InfoAdicional_Descricao3 as InfoAdicional_Descricao3, ");
            s.AppendLine(" einv_Movimentos.InfoAdicional_Descricao4 as InfoAdicional_Descricao4, ");
            s.AppendLine(" einv_Movimentos.InfoAdicional_Valor1 as InfoAdicional_Valor1, ");
            s.AppendLine(" einv_Movimentos.InfoAdicional_Valor2 as InfoAdicional_Valor2, ");
            s.AppendLine(" einv_Movimentos.InfoAdicional_Valor3 as InfoAdicional_Valor3, ");
            s.AppendLine(" einv_Movimentos.InfoAdicional_Valor4 as InfoAdicional_Valor4, ");
            s.AppendLine(" einv_Movimentos.MontantePrePago , ");
            s.AppendLine(" eInv_Movimentos.TipoPaga,eInv_Movimentos.TipoPaga_IBAN, eInv_Movimentos.TipoPaga_SWIFT, eInv_Movimentos.TipoPaga_NomeTitCart, eInv_Movimentos.TipoPaga_ContaPrinc, ");
            s.AppendLine(" eInv_Movimentos.TipoPaga_TipoCartao, ");
            s.AppendLine(" eInv_Movimentos.CodigoComprador, ");
            s.AppendLine(" eInv_Movimentos.LocalEntregaGLN, ");

            // The fixed notes for invoices, debit notes and credit notes are all returned, and the
            // query does not choose among them by document kind.
            s.AppendLine(" isnull(eInv_Movimentos.ObsFixaFAC,'') as ObsFixaFAC, ");
            s.AppendLine(" isnull(eInv_Movimentos.ObsFixaND,'') as ObsFixaND, ");
            s.AppendLine(" isnull(eInv_Movimentos.ObsFixaNC,'') as ObsFixaNC, ");

            // Each reference is cut to its first 8000 characters, and a null reference becomes ''.
            s.AppendLine(" substring(isnull(einv_Movimentos.Ref_Encomenda,''),1,8000) as OrderReference, ");
            s.AppendLine(" substring(isnull(einv_Movimentos.Ref_Fatura,''),1,8000) as InvoiceDocumentReference, ");
            s.AppendLine(" substring(isnull(einv_Movimentos.Ref_NotaCredito,''),1,8000) as CreditNoteDocumentReference, ");
            s.AppendLine(" substring(isnull(einv_Movimentos.Ref_NotaDebito,''),1,8000) as DebitNoteDocumentReference, ");

            s.AppendLine(" einv_Movimentos.RepLegFor_Nome, ");
            s.AppendLine(" einv_Movimentos.RepLegFor_Contrib,");
            s.AppendLine(" einv_Movimentos.RepLegFor_Morada1,");
            s.AppendLine(" einv_Movimentos.RepLegFor_Morada2,");
            s.AppendLine(" einv_Movimentos.RepLegFor_Morada3,");
            s.AppendLine(" einv_Movimentos.RepLegFor_CodPost, ");
            s.AppendLine(" einv_Movimentos.RepLegFor_Distrito ,");
            s.AppendLine(" einv_Movimentos.RepLegFor_Pais,");

            s.AppendLine(" einv_Movimentos.Recebe_Id, ");
            s.AppendLine(" einv_Movimentos.Recebe_Nome, ");
            s.AppendLine(" einv_Movimentos.Recebe_RegConserv, ");
            s.AppendLine(" einv_Movimentos.RefAvisoEnvio, ");
            s.AppendLine(" einv_Movimentos.NumAvisoRecRef, ");
            s.AppendLine(" einv_Movimentos.PeriodoFactura, ");
            s.AppendLine(" einv_Movimentos.Ref_OrdemVenda, ");
            s.AppendLine(" einv_Movimentos.TipoPaga_NumMandato, ");
            s.AppendLine(" einv_Movimentos.TipoPaga_ContaDebitar, ");
            s.AppendLine(" einv_Movimentos.TipoPaga_IDConta, ");

            s.AppendLine("  ");

            s.AppendLine(" isnull(ParamGeral.RegistoComercial,'') as RegistoComercial, ");
            s.AppendLine(" isnull(ParamGeral.ContribuinteEmpresa,'') as AccountingSupplierParty_ID, ");
            s.AppendLine(" isnull(ParamGeral.NomeEmpresa,'') as AccountingSupplierParty_Name, ");
            s.AppendLine(" isnull(ParamGeral.MoradaEmpresa,'') as AccountingSupplierParty_StreetName, ");
            s.AppendLine(" isnull(ParamGeral.CodPostEmpresa,'') as AccountingSupplierParty_PostalZone, ");
            // The company region falls back to the description of the company postal code in
            // v_TabPostal when LocalidadeEmpresa is null or empty. Example: LocalidadeEmpresa ''
            // and a postal row described 'X' give 'X'; with no postal row either, the result is
            // ''.
            s.AppendLine("(Case isnull(ParamGeral.LocalidadeEmpresa,'')  When '' Then isnull(TP1.Descricao,'') else  isnull(ParamGeral.LocalidadeEmpresa,'') End)as AccountingSupplierParty_Region, ");
            s.AppendLine(" isnull(ParamGeral.PaisEmpresa,'')  as AccountingSupplierParty_Country, ");
            s.AppendLine(" isnull(ParamGeral.EMail_SMTPFrom,'')  as AccountingSupplierParty_ElectronicMail, ");
            // The two schemas name the company email and trade-name columns differently, and both
            // branches map them to the same aliases.
            if (isVerba)
            {
                s.AppendLine(" isnull(ParamGeral.Email,'')  as AccountingSupplierParty_EmailEmpresa, ");
                s.AppendLine(" isnull(ParamGeral.DesignaComercial,'')  as AccountingSupplierParty_DesignaComercialEmpresa, ");
            }
            else
            {
                s.AppendLine(" isnull(ParamGeral.EmailEmpresa,'')  as AccountingSupplierParty_EmailEmpresa, ");
                s.AppendLine(" isnull(ParamGeral.DesignaComercialEmpresa,'')  as AccountingSupplierParty_DesignaComercialEmpresa, ");
            }
            s.AppendLine(" isnull(ParamGeral.CapitalSocial,'')  as AccountingSupplierParty_CapitalSocial, ");
            
            // Same aliasing pattern for the default product description and the company phone,
            // which come from differently named ParamGeral columns in each schema.
            if (!isVerba)
            {
                s.AppendLine(" isnull(ParamGeral.DescricaoProdutoVaziaEmpresa,'') as DescricaoProdutoVaziaEmpresa, ");
                s.AppendLine(" isnull(ParamGeral.TelefoneEmpresa,'') as AccountingSupplierParty_Telefone, ");
            }
            else
            {
                s.AppendLine(" isnull(ParamGeral.Saft_ProductDescriptionDefault,'') as DescricaoProdutoVaziaEmpresa, ");
                s.AppendLine(" isnull(ParamGeral.Telefone,'') as AccountingSupplierParty_Telefone, ");
            }
            
            s.AppendLine(" isnull(MovCliente.Codigo,'') as CodigoCliente,  ");
            s.AppendLine(" isnull(MovCliente.Tipo,'') as Tipo,  ");
            s.AppendLine(" isnull(MovCliente.Numero,'') as Numero,  ");
            s.AppendLine(" isnull(MovCliente.Ano,'') as Ano,  ");
            s.AppendLine(" isnull(MovCliente.QRCode,'') as QRCode,  ");
            // ATCUD is converted to varchar(800) before the null check, so it always comes back as
            // text and is never null.
            s.AppendLine(" IsNull(Convert(varchar (800), MovCliente.ATCUD),'') AS ATCUD, ");
            s.AppendLine(" MovCliente.TipoMovClassifica,  ");
            s.AppendLine(" MovCliente.Contribuinte as AccountingCustomerParty_ID,  ");
            s.AppendLine(" MovCliente.Descricao as AccountingCustomerParty_Name,  ");
            s.AppendLine(" MovCliente.Morada as AccountingCustomerParty_StreetName,  ");
            s.AppendLine(" MovCliente.CodPostal as AccountingCustomerParty_PostalZone,  ");
            s.AppendLine(" MovCliente.Local as AccountingCustomerParty_Region,  ");
            s.AppendLine(" MovCliente.Pais as AccountingCustomerParty_Country,  ");
            s.AppendLine(" einv_Movimentos.Email as AccountingCustomerParty_Email,  ");
            s.AppendLine(" Clientes.Telefone as AccountingCustomerParty_Telefone,  ");
            s.AppendLine(" Clientes.Fax as AccountingCustomerParty_Telefax,  ");
            // When isVerba is set, the customer contact is the empty string for every document.
            if (isVerba)
            {
                s.AppendLine(" '' as AccountingCustomerParty_Contacto,  ");
            }
            else
            {
                s.AppendLine(" Clientes.Contacto as AccountingCustomerParty_Contacto,  ");
            }
            s.AppendLine(" DadosTransporte.Data_Inicio as EstimatedDeliveryPeriod_StartDate,  ");
            s.AppendLine(" DadosTransporte.Data_Fim as EstimatedDeliveryPeriod_EndDate, ");
            s.AppendLine(" DadosTransporte.Hora_Fim as EstimatedDeliveryPeriod_EndTime, ");

            s.AppendLine(" DadosTransporte.Data_Entrega as ActualDeliveryDate, ");
            // No delivery time is read; this column is the constant ''.
            s.AppendLine(" '' as ActualDeliveryTime, ");

            s.AppendLine("  ");

            // Picks the source of the seven Delivery columns. Option 3 uses the unloading address
            // with its country name from TabPais, and option 2 uses the loading address with
            // TabPais2. Option 1 uses the header customer address with TabPais3 and an empty
            // district and party name. Any other value emits none of these columns, and all three
            // country joins stay in FROM whichever branch runs.
            if (opcao_de_moradas_carga_descarga_cliente == 3)
            {
                s.AppendLine(" DadosTransporte.Descarga_Morada as DeliveryAddress_StreetName, ");
                s.AppendLine(" DadosTransporte.Descarga_Localidade as DeliveryAddress_CityName, ");
                s.AppendLine(" DadosTransporte.Descarga_CodPostal as DeliveryAddress_PostalZone, ");
                s.AppendLine(" DadosTransporte.Descarga_Distrito as  DeliveryAddress_District, ");
                s.AppendLine(" IsNull(TabPais.Descricao,'') as DeliveryAddress_Country, ");
                s.AppendLine(" DadosTransporte.Descarga_Pais as DeliveryAddress_CountryCode, ");
                s.AppendLine(" DadosTransporte.Descarga_EntregaID as Delivery_PartyName,  ");
            }
            else if (opcao_de_moradas_carga_descarga_cliente == 2)
            {
                s.AppendLine(" DadosTransporte.Carga_Morada as DeliveryAddress_StreetName, ");
                s.AppendLine(" DadosTransporte.Carga_Localidade as DeliveryAddress_CityName, ");
                s.AppendLine(" DadosTransporte.Carga_CodPostal as DeliveryAddress_PostalZone, ");
                s.AppendLine(" DadosTransporte.Carga_Distrito as  DeliveryAddress_District, ");
                s.AppendLine(" IsNull(TabPais2.Descricao,'') as DeliveryAddress_Country, ");
                s.AppendLine(" DadosTransporte.Carga_Pais as DeliveryAddress_CountryCode, ");
                s.AppendLine(" DadosTransporte.Carga_EntregaID as Delivery_PartyName,  ");
            }
            else if (opcao_de_moradas_carga_descarga_cliente == 1)
            {
                s.AppendLine(" MovCliente.Morada as DeliveryAddress_StreetName,  ");
                s.AppendLine(" MovCliente.Local as DeliveryAddress_CityName, ");
                s.AppendLine(" MovCliente.CodPostal as DeliveryAddress_PostalZone,  ");
                s.AppendLine(" '' as  DeliveryAddress_District, ");
                s.AppendLine(" IsNull(TabPais3.Descricao,'') as DeliveryAddress_Country,  ");
                s.AppendLine(" MovCliente.Pais as DeliveryAddress_CountryCode, ");
                s.AppendLine(" '' as Delivery_PartyName,  ");
            }
            s.AppendLine("  ");

            s.AppendLine(" MovCliente.ValCambio,MovCliente.Cambio,   ");
            s.AppendLine(" MovCliente.Desconto1,  ");
            s.AppendLine(" MovCliente.Desconto2,  ");
            s.AppendLine(" MovCliente.Desconto3,  ");
            s.AppendLine(" MovCliente.Desconto4,  ");
            s.AppendLine(" MovCliente.Desconto5,  ");
            s.AppendLine(" MovCliente.Desconto6,  ");


            s.AppendLine(" MovCliente.DataVenc,   ");
            s.AppendLine(" MovCliente.IncidIRS,   ");
            s.AppendLine(" MovCliente.TipoRetencao,  ");
            s.AppendLine(" Clientes.MotivoRetencao,  ");
            s.AppendLine(" MovCliente.ValorIRS,  ");
            s.AppendLine(" MovCliente.TotalDoc,  ");
            s.AppendLine(" MovCliente.Observa,  ");

            s.AppendLine(" MovCliente.DescontoFinanceiro, ");
            s.AppendLine(" MovCliente.DescontoFinanceiroPerc, ");

            // Header net amount after the header discount, e.g. Valor 1000 and Desconto 50 give
            // 950.
            s.AppendLine(" MovCliente.Valor-MovCliente.Desconto as MC_LineExtensionAmount  , ");
            // The withheld IRS is added back after removing VAT. Example: TotalDoc 1180, Iva 230
            // and ValorIRS 50 give 1180 - 230 + 50 = 1000.
            s.AppendLine(" MovCliente.TotalDoc-MovCliente.Iva+MovCliente.ValorIRS as MC_TaxExclusiveAmount  , ");


            // ISO code of the document's own currency, null when MovCliente.Cambio has no Cambios
            // row.
            s.AppendLine(" Cambios.ISO4217, ");

            // Each header VAT slot yields its code, a label of region, code and rate joined by
            // spaces plus '%', a base of slot value minus slot discount, the rate and the VAT
            // amount. Concatenating with a null gives null in SQL Server by default, so a slot
            // with no TabIva match gets '' as its label. Example: region PT, code NOR and a rate
            // converting to '23' give 'PT NOR 23%'; Valor1 500 and Desconto1 25 give a base of
            // 475.
            s.AppendLine(" MovCliente.Tabiva1 as Iva1_Cod, IsNull(TabIva1.Saft_TaxCountryRegion+' '+TabIva1.Saft_TaxCode+' '+CONVERT(varchar,TabIva1.Taxa)+'%','') as Iva1_Desc,  MovCliente.Valor1-MovCliente.Desconto1 as Iva1_Incidencia, MovCliente.TaxIva1 as Iva1_Taxa , MovCliente.ValIva1 as Iva1_Val, ");

            s.AppendLine(" MovCliente.Tabiva2 as Iva2_Cod, IsNull(TabIva2.Saft_TaxCountryRegion+' '+TabIva2.Saft_TaxCode+' '+CONVERT(varchar,TabIva2.Taxa)+'%','') as Iva2_Desc,  MovCliente.Valor2-MovCliente.Desconto2 as Iva2_Incidencia, MovCliente.TaxIva2 as Iva2_Taxa , MovCliente.ValIva2 as Iva2_Val, ");

            s.AppendLine(" MovCliente.Tabiva3 as Iva3_Cod, IsNull(TabIva3.Saft_TaxCountryRegion+' '+TabIva3.Saft_TaxCode+' '+CONVERT(varchar,TabIva3.Taxa)+'%','') as Iva3_Desc,  MovCliente.Valor3-MovCliente.Desconto3 as Iva3_Incidencia, MovCliente.TaxIva3 as Iva3_Taxa , MovCliente.ValIva3 as Iva3_Val, ");

            s.AppendLine(" MovCliente.Tabiva4 as Iva4_Cod, IsNull(TabIva4.Saft_TaxCountryRegion+' '+TabIva4.Saft_TaxCode+' '+CONVERT(varchar,TabIva4.Taxa)+'%','') as Iva4_Desc,  MovCliente.Valor4-MovCliente.Desconto4 as Iva4_Incidencia, MovCliente.TaxIva4 as Iva4_Taxa , MovCliente.ValIva4 as Iva4_Val, ");

            s.AppendLine(" MovCliente.Tabiva5 as Iva5_Cod, IsNull(TabIva5.Saft_TaxCountryRegion+' '+TabIva5.Saft_TaxCode+' '+CONVERT(varchar,TabIva5.Taxa)+'%','') as Iva5_Desc,  MovCliente.Valor5-MovCliente.Desconto5 as Iva5_Incidencia, MovCliente.TaxIva5 as Iva5_Taxa , MovCliente.ValIva5 as Iva5_Val, ");

            s.AppendLine(" MovCliente.Tabiva6 as Iva6_Cod, IsNull(TabIva6.Saft_TaxCountryRegion+' '+TabIva6.Saft_TaxCode+' '+CONVERT(varchar,TabIva6.Taxa)+'%','') as Iva6_Desc,  MovCliente.Valor6-MovCliente.Desconto6 as Iva6_Incidencia, MovCliente.TaxIva6 as Iva6_Taxa , MovCliente.ValIva6 as Iva6_Val, ");

            // Tax codes and regions of the six slots are also returned separately, each '' when
            // the slot has no TabIva match.
            s.AppendLine("  isNull(TabIva1.Saft_TaxCode,'') as Iva1_Saft_TaxCode, ");
            s.AppendLine("  isNull(TabIva2.Saft_TaxCode,'') as Iva2_Saft_TaxCode, ");
            s.AppendLine("  isNull(TabIva3.Saft_TaxCode,'') as Iva3_Saft_TaxCode, ");
            s.AppendLine("  isNull(TabIva4.Saft_TaxCode,'') as Iva4_Saft_TaxCode, ");
            s.AppendLine("  isNull(TabIva5.Saft_TaxCode,'') as Iva5_Saft_TaxCode, ");
            s.AppendLine("  isNull(TabIva6.Saft_TaxCode,'') as Iva6_Saft_TaxCode, ");


            s.AppendLine("  isNull(TabIva1.Saft_TaxCountryRegion,'') as Iva1_Saft_TaxCountryRegion, ");
            s.AppendLine("  isNull(TabIva2.Saft_TaxCountryRegion,'') as Iva2_Saft_TaxCountryRegion, ");
            s.AppendLine("  isNull(TabIva3.Saft_TaxCountryRegion,'') as Iva3_Saft_TaxCountryRegion, ");
            s.AppendLine("  isNull(TabIva4.Saft_TaxCountryRegion,'') as Iva4_Saft_TaxCountryRegion, ");
            s.AppendLine("  isNull(TabIva5.Saft_TaxCountryRegion,'') as Iva5_Saft_TaxCountryRegion, ");
            s.AppendLine("  isNull(TabIva6.Saft_TaxCountryRegion,'') as Iva6_Saft_TaxCountryRegion, ");

            // A null stamp duty value is returned as 0.
            s.AppendLine(" isnull(MovCliente.ImpSelo,0) as ImpSelo, ");

            s.AppendLine(" MovCliente.Iva as Total_Iva, ");
            s.AppendLine(" MovCliente.Valor as Total_Valor, ");
            s.AppendLine(" MovCliente.Desconto as Total_Desconto, ");

            // Certification note and document hash come back as '' when null.
            s.AppendLine(" isnull(MovCliente.NotaCertificacao,'') as NotaCertificacao, ");
            s.AppendLine(" isnull(MovCliente.Hash,'') as Hash, ");

            // Line columns default to '' or 0 through IsNull. Because MovProduto is left-joined, a
            // document with no lines still yields one row, carrying these empty values instead of
            // returning nothing.
            s.AppendLine(" IsNull(MovProduto.DataDisposicao, '') as MP_DataDisposicao, ");
            s.AppendLine(" IsNull(MovProduto.Codigo, '') as MP_Codigo, ");
            s.AppendLine(" IsNull(MovProduto.Identifica, '') as MP_Identifica, ");
            s.AppendLine(" IsNull(MovProduto.Descricao, '') as MP_Descricao, ");
            s.AppendLine(" IsNull(MovProduto.QuantNormal ,0) as QuantNormal,  ");
            s.AppendLine(" IsNull(MovProduto.Preco,0) as MP_Preco, ");
            // The unit code has no null default, so it is null when the line's unit has no
            // TabUnidades match.
            s.AppendLine(" TabUnidades.CUMECI as MP_Unidade, ");
            s.AppendLine(" IsNull(MovProduto.ValorIliq ,0) as ValorIliq, ");
            s.AppendLine(" IsNull(MovProduto.TotalDesconto ,0) as MP_TotalDesconto, ");
            s.AppendLine(" IsNull(MovProduto.DescontoPer1 ,0) as MP_DescontoPer1, ");
            s.AppendLine(" IsNull(MovProduto.DescontoPer2 ,0) as MP_DescontoPer2, ");
            s.AppendLine(" IsNull(MovProduto.DescontoPer3 ,0) as MP_DescontoPer3, ");
            s.AppendLine(" IsNull(MovProduto.ValDesconto1 ,0) as MP_ValDesconto1, ");
            s.AppendLine(" IsNull(MovProduto.ValDesconto2 ,0) as MP_ValDesconto2, ");
            s.AppendLine(" IsNull(MovProduto.ValDesconto3 ,0) as MP_ValDesconto3, ");
            s.AppendLine(" IsNull(MovProduto.DescontoPerGeral ,0) as MP_DescontoPerGeral, ");
            s.AppendLine(" IsNull(MovProduto.ValDescontoGeral ,0) as MP_ValDescontoGeral, ");
            s.AppendLine(" IsNull(MovProduto.ObsLinha ,'') as MP_ObsLinha, ");

            s.AppendLine(" ISNULL(TabIvaMP.Saft_TaxCountryRegion,'') as  Saft_TaxCountryRegion, ");
            s.AppendLine(" ISNULL(MovProduto.IvaTabela ,'') as MP_IvaTab, ");
            // Line VAT label built the same way as the header slot labels, '' when the line's VAT
            // table has no match.
            s.AppendLine(" IsNull(TabIvaMP.Saft_TaxCountryRegion+' '+TabIvaMP.Saft_TaxCode+' '+CONVERT(varchar,TabIvaMP.Taxa)+'%','') as MP_IvaTab_Desc, ");
            s.AppendLine(" ISNULL(MovProduto.IvaTaxa,0) as MP_IvaTaxa, isnull(MovProduto.ValorIva,0)  as MP_IvaVal, ");
            s.AppendLine(" isnull(TabIvaMP.Saft_TaxCode,'') as  MP_Saft_TaxCode, ");

            // Extra-tax columns come from the per-line ImpostosMovProduto join. A line with
            // several extra taxes appears once per tax, repeating its own columns, and a line with
            // none gets '' and 0 here.
            s.AppendLine(" ISNULL(ImpostosConfig.Descricao ,'') as OutImp_Descricao, ");

            s.AppendLine(" IsNull(ImpostosMovProduto.CodigoImposto,'') as OutImp_Codigo, ");
            s.AppendLine(" IsNull(ImpostosMovProduto.Imposto, 0) as OutImp_ValImposto, ");
            s.AppendLine(" IsNull(ImpostosMovProduto.ValorIVA, 0) as OutImp_ValIva, ");
            s.AppendLine(" IsNull(ImpostosMovProduto.TabIVA,'') as OutImp_TabIva, ");
            s.AppendLine(" IsNull(ImpostosMovProduto.ValorUnitario,'') as OutImp_ValorUnitario, ");
            s.AppendLine(" IsNull(ImpostosMovProduto.Factor1*ImpostosMovProduto.Factor2*ImpostosMovProduto.Factor3,'') as OutImp_Fatores,  ");

            // Official reason and mention text for the exemption reason attached to this
            // particular extra-tax row.
            s.AppendLine(" IsNull(TabMotivosIseIva.MotivoOficial,'') as OutImp_MotivoIseIvaOficial, ");
            s.AppendLine(" IsNull(TabMotivosIseIva.Mencao,'') as OutImp_MotivoIseIvaMencao, ");
            s.AppendLine(" IsNull(Produtos.Saft_EAN,'') as Saft_EAN, ");
            // Sum of this line's extra taxes that carry a VAT table, repeated on each tax row of
            // the line and 0 when none exist. Example: taxes of 0.40 with TabIVA set and 0.10 with
            // TabIVA '' give 0.40.
            s.AppendLine(" isnull((Select sum(IMP.Imposto) from  ImpostosMovProduto as IMP  Where IMP.Tipo = MovProduto.Tipo and IMP.Numero = MovProduto.Numero and IMP.Ano = MovProduto.Ano and IMP.Identifica = MovProduto.Identifica and Imp.TabIVA<>'' ),0) as OutImp_SujIva, ");

            // Official reason and mention for the exemption reason of each header VAT slot, ''
            // when the slot has none.
            s.AppendLine(" isnull(TabMotivosIseIva1.MotivoOficial,'') as MotIseIvaOfi1,isnull(TabMotivosIseIva1.Mencao,'') as MotIseIvaMen1,");
            s.AppendLine(" isnull(TabMotivosIseIva2.MotivoOficial,'') as MotIseIvaOfi2,isnull(TabMotivosIseIva2.Mencao,'') as MotIseIvaMen2,");
            s.AppendLine(" isnull(TabMotivosIseIva3.MotivoOficial,'') as MotIseIvaOfi3,isnull(TabMotivosIseIva3.Mencao,'') as MotIseIvaMen3,");
            s.AppendLine(" isnull(TabMotivosIseIva4.MotivoOficial,'') as MotIseIvaOfi4,isnull(TabMotivosIseIva4.Mencao,'') as MotIseIvaMen4, ");
            s.AppendLine(" isnull(TabMotivosIseIva5.MotivoOficial,'') as MotIseIvaOfi5,isnull(TabMotivosIseIva5.Mencao,'') as MotIseIvaMen5, ");
            s.AppendLine(" isnull(TabMotivosIseIva6.MotivoOficial,'') as MotIseIvaOfi6,isnull(TabMotivosIseIva6.Mencao,'') as MotIseIvaMen6, ");

            // Last column of the select list, with no trailing comma. SibsEntidade comes from the
            // ConfigSibs rows whose NumRegisto is positive and is '' when there are none.
            s.AppendLine(" isnull(ConfigSibs.Entidade,'') as SibsEntidade,MovCliente.ReferenciaMB as SibsReferenciaMB ");

            // eInv_Movimentos drives the query. The with(nolock) hints let these reads see changes
            // from other transactions that are not yet committed.
            s.AppendLine(" from eInv_Movimentos  with(nolock) ");
            // The e-invoice record is matched to the header on type, number and date, not on year.
            s.AppendLine(" Inner Join MovCliente  with(nolock) on MovCliente.Tipo = eInv_Movimentos.Tipo and MovCliente.Numero = eInv_Movimentos.Numero and eInv_Movimentos.Data = MovCliente.Data ");
            s.AppendLine(" Left Outer Join TabTipoMov on TabTipoMov.Codigo = MovCliente.Tipo ");
            // Client and transport data are inner joins, so a document lacking either gets no rows
            // at all.
            s.AppendLine(" Inner Join Clientes  with(nolock) on Clientes.Codigo = MovCliente.Codigo ");
            s.AppendLine(" Inner Join DadosTransporte  with(nolock) on DadosTransporte.Tipo = MovCliente.Tipo and DadosTransporte.Numero = MovCliente.Numero and DadosTransporte.Ano = MovCliente.Ano  ");
            s.AppendLine(" Left Outer Join TabPais  with(nolock) on TabPais.Codigo = DadosTransporte.Descarga_Pais ");
            s.AppendLine(" Left Outer Join TabPais as TabPais2 with(nolock) on TabPais2.Codigo = DadosTransporte.Carga_Pais ");
            s.AppendLine(" Left Outer Join TabPais as TabPais3 with(nolock) on TabPais3.Codigo = MovCliente.Pais ");

            // TabIva is joined six times under separate aliases, one per header VAT slot. Left
            // joins keep the row when a slot code is empty or unknown.
            s.AppendLine(" Left Outer Join TabIva  as TabIva1 with(nolock) on TabIva1.Codigo = MovCliente.Tabiva1 ");
            s.AppendLine(" Left Outer Join TabIva  as TabIva2 with(nolock) on TabIva2.Codigo = MovCliente.Tabiva2 ");
            s.AppendLine(" Left Outer Join TabIva  as TabIva3 with(nolock) on TabIva3.Codigo = MovCliente.Tabiva3 ");
            s.AppendLine(" Left Outer Join TabIva  as TabIva4 with(nolock) on TabIva4.Codigo = MovCliente.Tabiva4 ");
            s.AppendLine(" Left Outer Join TabIva  as TabIva5 with(nolock) on TabIva5.Codigo = MovCliente.Tabiva5 ");
            s.AppendLine(" Left Outer Join TabIva  as TabIva6 with(nolock) on TabIva6.Codigo = MovCliente.Tabiva6 ");

            s.AppendLine(" Left Outer Join Cambios on Cambios.Codigo=MovCliente.Cambio ");

            // Document lines are left-joined on type, number and year, followed by each line's
            // extra taxes and its VAT table.
            s.AppendLine(" Left Outer Join MovProduto  with(nolock) on MovProduto.Tipo = MovCliente.Tipo and MovProduto.Numero = MovCliente.Numero and MovProduto.Ano = MovCliente.Ano ");
            s.AppendLine(" Left Outer Join ImpostosMovProduto  with(nolock) on ImpostosMovProduto.Tipo = MovProduto.Tipo and ImpostosMovProduto.Numero = MovProduto.Numero and ImpostosMovProduto.Ano = MovProduto.Ano and ImpostosMovProduto.Identifica = MovProduto.Identifica ");
            s.AppendLine(" Left Outer Join TabIva  as TabIvaMP with(nolock) on TabIvaMP.Codigo = MovProduto.IvaTabela ");

            // This join ignores the document and pairs every row with each ParamGeral row whose
            // NumRegisto is positive. With one such row nothing multiplies, and with none the
            // query returns no rows.
            s.AppendLine(" Inner Join ParamGeral  with(nolock) on ParamGeral.NumRegisto > 0 ");
            s.AppendLine(" Left Outer Join ImpostosConfig on ImpostosConfig.Codigo=ImpostosMovProduto.CodigoImposto ");

            s.AppendLine(" Left Outer Join Produtos on Produtos.Codigo=MovProduto.Codigo ");
            s.AppendLine(" Left Outer Join TabMotivosIseIva on TabMotivosIseIva.Codigo=ImpostosMovProduto.MotivoIseIva ");

            s.AppendLine(" Left Outer Join TabMotivosIseIva  as TabMotivosIseIva1 with(nolock) on TabMotivosIseIva1.Codigo = MovCliente.Tabiva1MotivoIse ");
            s.AppendLine(" Left Outer Join TabMotivosIseIva  as TabMotivosIseIva2 with(nolock) on TabMotivosIseIva2.Codigo = MovCliente.Tabiva2MotivoIse ");
            s.AppendLine(" Left Outer Join TabMotivosIseIva  as TabMotivosIseIva3 with(nolock) on TabMotivosIseIva3.Codigo = MovCliente.Tabiva3MotivoIse ");
            s.AppendLine(" Left Outer Join TabMotivosIseIva  as TabMotivosIseIva4 with(nolock) on TabMotivosIseIva4.Codigo = MovCliente.Tabiva4MotivoIse ");
            s.AppendLine(" Left Outer Join TabMotivosIseIva  as TabMotivosIseIva5 with(nolock) on TabMotivosIseIva5.Codigo = MovCliente.Tabiva5MotivoIse ");
            s.AppendLine(" Left Outer Join TabMotivosIseIva  as TabMotivosIseIva6 with(nolock) on TabMotivosIseIva6.Codigo = MovCliente.Tabiva6MotivoIse ");

            // ConfigSibs is paired the same way but as a left join, so with no positive NumRegisto
            // the rows remain and SibsEntidade is ''.
            s.AppendLine(" left Outer Join ConfigSibs on ConfigSibs.NumRegisto>0 ");

            s.AppendLine(" Left Outer Join TabUnidades on TabUnidades.Codigo=MovProduto.Unidade ");
            s.AppendLine(" Left Outer join PagaComo on PagaComo.Codigo=MovCliente.PagaComo ");
            // Extra line data is matched on the line Identifica alone.
            s.AppendLine(" Left Outer Join MovProdutoOutrosDados on MovProdutoOutrosDados.IdentificaMP=MovProduto.Identifica ");


            // Postal code lookup that feeds the company region fallback in the select list.
            s.AppendLine(" Left Outer Join v_TabPostal as TP1 on TP1.Codigo=ParamGeral.CodPostEmpresa ");
            s.AppendLine(" Left Outer Join ECU4_EPagamentos_Transactions on ECU4_EPagamentos_Transactions.Tipo=MovCliente.Tipo and ECU4_EPagamentos_Transactions.Numero=MovCliente.Numero and ECU4_EPagamentos_Transactions.Ano=MovCliente.Ano ");
               
            

            // @tipo, @numero and @ano select a single document, and the caller must bind all
            // three.
            s.AppendLine(" Where eInv_Movimentos.NumRegisto > 0 ");
            s.AppendLine(" and MovCliente.Tipo=@tipo and MovCliente.Numero=@numero and MovCliente.Ano=@ano ");
            // Ordering by line record number, then line id, keeps each line's extra-tax rows next
            // to each other and the lines in stored order.
            s.AppendLine(" Order By MovProduto.NumRegisto, MovProduto.Identifica ");

            return s.ToString();
        }
        #endregion comuns
    }
}
