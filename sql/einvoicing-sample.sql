-- Sample company for 002's e-invoicing (eInvoicing), run after sql/company.sql with the stand-in's
-- load command: an invoice FT 1/2025 of two lines (23% VAT, and VAT-exempt with reason M07), a
-- debit note ND 1/2025 and a credit note NC 1/2025, both referring to the invoice. The credit note
-- takes the loading address (eInv_Config.TipoMoradaNotaCredito = 2).

insert into ParamGeral (Ano, ContribuinteEmpresa, NomeEmpresa, CambioDef, RegistoComercial, MoradaEmpresa, CodPostEmpresa, LocalidadeEmpresa, PaisEmpresa, EMail_SMTPFrom, CapitalSocial, Saft_IvaIseRegiao, LoteRef0, LoteRef1, Email, DesignaComercial, Saft_ProductDescriptionDefault, Telefone, EmailEmpresa, DesignaComercialEmpresa, DescricaoProdutoVaziaEmpresa, TelefoneEmpresa)
values (2025, '509999990', 'Empresa Exemplo Lda', 'EUR', 'CRC Lisboa 509999990', 'Rua Um 1', '1000-001', 'Lisboa', 'PT', 'faturas@exemplo.pt', '5000.00', '', 'Lote', 'Validade', 'geral@exemplo.pt', 'Exemplo', 'Artigo', '210000001', 'geral@exemplo.pt', 'Exemplo', 'Artigo', '210000001');
insert into eInv_Config (TipoMoradaNotaCredito) values (2);
insert into Cambios (Codigo, Descricao, ISO4217) values ('EUR', 'Euro', 'EUR');
insert into TabPais (Codigo, Descricao) values ('PT', 'Portugal'), ('ES', 'Espanha');
insert into v_TabPostal (Codigo, Descricao) values ('1000-001', 'Lisboa');
insert into TabIva (Codigo, Descricao, Saft_TaxCountryRegion, Saft_TaxCode, Taxa) values ('NOR', 'Normal', 'PT', 'NOR', 23), ('ISE', 'Isento', 'PT', 'ISE', 0);
insert into TabMotivosIseIva (Codigo, MotivoOficial, Mencao) values ('M07', 'M07', 'Isento artigo 9.º do CIVA');
insert into TabUnidades (Codigo, Descricao, CUMECI) values ('UN', 'Unidade', 'C62');
insert into PagaComo (Codigo, Descricao, ClassificaSaft) values ('TB', 'Transferência', 'TB');
insert into TabTipoMov (Codigo, Descricao, Modulo, TipoMovClassifica, Adiantamento) values ('FT', 'Fatura', 'CL', 'FT', ''), ('ND', 'Nota de débito', 'CL', 'ND', ''), ('NC', 'Nota de crédito', 'CL', 'NC', '');
insert into Clientes (Codigo, Descricao, Telefone, Fax, Contacto, MotivoRetencao) values ('C1', 'Cliente Publico', '220000002', '', 'Ana', '');
insert into Produtos (Codigo, Descricao, Saft_EAN, ControlaDataValidade_Fabrico) values ('P1', 'Papel A4', '5600000000011', 0), ('P2', 'Formacao', '', 0), ('P3', 'Portes', '', 0);

insert into MovCliente (Tipo, Numero, Ano, Data, DataVenc, Codigo, Modulo, NumDocAT, QRCode, ATCUD, TipoMovClassifica, Contribuinte, Descricao, Morada, CodPostal, Local, Pais, Cambio, ValCambio, FormulaCalcCambioB, CondPag, PagaComo,
  Desconto, Desconto1, Desconto2, Valor, Valor1, Valor2, Tabiva1, Tabiva2, Tabiva2MotivoIse, TaxIva1, TaxIva2, ValIva1, ValIva2, Iva, IncidIRS, ValorIRS, TotalDoc, Observa, DescontoFinanceiro, DescontoFinanceiroPerc, ImpSelo, NotaCertificacao, Hash, ReferenciaMB, Armazem)
values
('FT', 1, 2025, '2025-03-10', '2025-04-09', 'C1', 'VD', 'FT 2025/1', '', 'ABCD1234-1', 'FT', '600000001', 'Cliente Publico', 'Avenida Dois 2', '4000-002', 'Porto', 'PT', 'EUR', 1, 0, '30', 'TB',
  0, 0, 0, 140, 100, 40, 'NOR', 'ISE', 'M07', 23, 0, 23, 0, 23, 0, 0, 163, 'Fatura de exemplo', 0, 0, 0, 'AbCd-Processado por programa certificado n.º 9999/AT', 'AbCdHash', '', ''),
('ND', 1, 2025, '2025-03-20', '2025-04-19', 'C1', 'VD', 'ND 2025/1', '', 'ABCD1235-1', 'ND', '600000001', 'Cliente Publico', 'Avenida Dois 2', '4000-002', 'Porto', 'PT', 'EUR', 1, 0, '30', 'TB',
  0, 0, 0, 10, 10, 0, 'NOR', '', '', 23, 0, 2.3, 0, 2.3, 0, 0, 12.3, 'Portes em falta', 0, 0, 0, 'EfGh-Processado por programa certificado n.º 9999/AT', 'EfGhHash', '', ''),
('NC', 1, 2025, '2025-03-25', '2025-03-25', 'C1', 'VD', 'NC 2025/1', '', 'ABCD1236-1', 'NC', '600000001', 'Cliente Publico', 'Avenida Dois 2', '4000-002', 'Porto', 'PT', 'EUR', 1, 0, '0', 'TB',
  0, 0, 0, 50, 50, 0, 'NOR', '', '', 23, 0, 11.5, 0, 11.5, 0, 0, 61.5, 'Devolucao', 0, 0, 0, 'IjKl-Processado por programa certificado n.º 9999/AT', 'IjKlHash', '', '');

insert into MovProduto (Tipo, Numero, Ano, Identifica, Codigo, Descricao, QuantNormal, Preco, Unidade, ValorIliq, TotalDesconto, DescontoPer1, DescontoPer2, DescontoPer3, ValDesconto1, ValDesconto2, ValDesconto3, DescontoPerGeral, ValDescontoGeral, ObsLinha, IvaTabela, IvaTaxa, ValorIva, DataDisposicao)
values
('FT', 1, 2025, 'FT1-1', 'P1', 'Papel A4', 2, 50, 'UN', 100, 0, 0, 0, 0, 0, 0, 0, 0, 0, '', 'NOR', 23, 23, '2025-03-10'),
('FT', 1, 2025, 'FT1-2', 'P2', 'Formacao', 1, 40, 'UN', 40, 0, 0, 0, 0, 0, 0, 0, 0, 0, 'Isenta', 'ISE', 0, 0, '2025-03-10'),
('ND', 1, 2025, 'ND1-1', 'P3', 'Portes', 1, 10, 'UN', 10, 0, 0, 0, 0, 0, 0, 0, 0, 0, '', 'NOR', 23, 2.3, '2025-03-20'),
('NC', 1, 2025, 'NC1-1', 'P1', 'Papel A4', 1, 50, 'UN', 50, 0, 0, 0, 0, 0, 0, 0, 0, 0, '', 'NOR', 23, 11.5, '2025-03-25');

insert into eInv_Movimentos (Tipo, Numero, Data, TermosPagamento, DataInicial, DataFinal, NumContrato, NumCompromisso, MontantePrePago, TipoPaga, TipoPaga_IBAN, TipoPaga_SWIFT, ObsFixaFAC, ObsFixaND, ObsFixaNC, Ref_Encomenda, Ref_Fatura, PeriodoFactura, Email, Recebe_Id)
values
('FT', 1, '2025-03-10', 'Pagamento a 30 dias', '2025-03-01', '2025-03-31', 'CT-7', 'CO-11', 0, '30', 'PT50000000000000000000000', 'BNKPPTPL', 'Obrigado', '', '', 'ENC-5', '', 'Marco 2025', 'compras@cliente.pt', ''),
('ND', 1, '2025-03-20', 'Pagamento a 30 dias', '', '', 'CT-7', 'CO-11', 0, '30', 'PT50000000000000000000000', 'BNKPPTPL', '', 'Acerto', '', 'ENC-5', 'FT 2025/1', 'Marco 2025', 'compras@cliente.pt', ''),
('NC', 1, '2025-03-25', '', '', '', 'CT-7', 'CO-11', 0, '30', 'PT50000000000000000000000', 'BNKPPTPL', '', '', 'Devolucao', 'ENC-5', 'FT 2025/1', 'Marco 2025', 'compras@cliente.pt', '');

insert into DadosTransporte (Tipo, Numero, Ano, Data_Inicio, Data_Fim, Hora_Fim, Data_Entrega, Descarga_Morada, Descarga_Localidade, Descarga_CodPostal, Descarga_Distrito, Descarga_Pais, Descarga_EntregaID, Carga_Morada, Carga_Localidade, Carga_CodPostal, Carga_Distrito, Carga_Pais, Carga_EntregaID)
values
('FT', 1, 2025, '2025-03-10', '2025-03-11', '10:00', '2025-03-11', 'Armazem Cliente 3', 'Maia', '4470-003', 'Porto', 'PT', 'ENTREGA-1', 'Armazem Empresa 4', 'Sintra', '2710-004', 'Lisboa', 'PT', 'CARGA-1'),
('ND', 1, 2025, '2025-03-20', '2025-03-20', '10:00', '2025-03-20', 'Armazem Cliente 3', 'Maia', '4470-003', 'Porto', 'PT', 'ENTREGA-1', 'Armazem Empresa 4', 'Sintra', '2710-004', 'Lisboa', 'PT', 'CARGA-1'),
('NC', 1, 2025, '2025-03-25', '2025-03-25', '10:00', '2025-03-25', 'Armazem Cliente 3', 'Maia', '4470-003', 'Porto', 'PT', 'ENTREGA-1', 'Armazem Empresa 4', 'Sintra', '2710-004', 'Lisboa', 'PT', 'CARGA-1');
