// Stand-in for the back-office COM library VerbaService (outside code): its data classes, with the
// members the REST service (004) reads and writes, plus the few the stand-in's own store keeps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VerbaService
{
    public class cClient
    {
        public bool int_Error;
        public string int_ErrorDesc = "";
        public string Address = "", City = "", Code = "", Country = "", Email = "", Fax = "", FiscalID = "", Language = "";
        public string ClientName = "", Observations = "", Phone = "", Postal_Code = "", pref_Email = "", pref_Name = "", pref_Phone = "";
        public string SendOptions = "", WebSite = "", Login = "";
        // Kept by the store only.
        public string Password = "", Grupo = "", Familia = "", SubFamilia = "";
        public bool Activo = true;
    }

    public class cTax
    {
        public bool int_Error;
        public string int_ErrorDesc = "";
        public string Id = "", TaxDefault = "", TaxName = "", TaxRegion = "";
        public decimal TaxValue;
    }

    public class cItemDiscount
    {
        public decimal Desc1, Desc2, Desc3;
    }

    public class cItem
    {
        public bool int_Error;
        public string int_ErrorDesc = "";
        public string Id = "", ProductName = "", ProductDescription = "", Unit = "";
        public string Grupo = "", GrupoDesc = "", Familia = "", FamiliaDesc = "", SubFamilia = "", SubFamiliaDesc = "", Pro_Promotion = "";
        public decimal Discount, Quantity, UnitPrice, SubTotal, TaxAmount, DiscountAmount, Total, Weight, CurrentStock, Tax_Duties, Pro_Discount;
        public cTax Tax = new cTax();
        public cItemDiscount Discount_Ex;
        // Document lines only.
        public string LineNote = "";
        public bool Activo = true;
    }

    /// <summary>The lines of a document, as the COM interface exposes them.</summary>
    public interface _cItems : IEnumerable
    {
        void Add(ref string Id, ref string Name, ref string Description, ref decimal UnitPrice, ref decimal Quantity, ref string Unit, ref decimal Discount,
            ref cTax Tax, ref decimal SubTotal, ref decimal TaxAmount, ref decimal Total, ref string LineNote, ref cItemDiscount DiscountEx,
            ref bool LiquidPercent, ref int DiscountType, ref string TBDescription, ref string DiscountFixed);
    }

    public class cItems : List<cItem>, _cItems
    {
        public void Add(ref string Id, ref string Name, ref string Description, ref decimal UnitPrice, ref decimal Quantity, ref string Unit, ref decimal Discount,
            ref cTax Tax, ref decimal SubTotal, ref decimal TaxAmount, ref decimal Total, ref string LineNote, ref cItemDiscount DiscountEx,
            ref bool LiquidPercent, ref int DiscountType, ref string TBDescription, ref string DiscountFixed)
        {
            Add(new cItem
            {
                Id = Id ?? "", ProductName = Name ?? "", ProductDescription = Description ?? "", UnitPrice = UnitPrice, Quantity = Quantity,
                Unit = Unit ?? "", Discount = Discount, Tax = Tax ?? new cTax(), SubTotal = SubTotal, TaxAmount = TaxAmount, Total = Total,
                LineNote = LineNote ?? "", Discount_Ex = DiscountEx
            });
        }
    }

    public class cInvoice
    {
        public bool int_Error;
        public string int_ErrorDesc = "";
        public cClient Client = new cClient();
        public cItems Items = new cItems();
        public string DueDate = "", IDate = "", ManualSequenceNumber = "", Observations = "", Reference = "", SequenceID = "", TaxExemption = "";
        public string Id = "", archived = "", typee = "", sequence_number = "", Message = "", MB_Reference = "", Status = "", CambioCurrency = "EUR";
        public decimal Retention, sum_valorIliq, Discount, before_taxes, taxes, Total;
        // Kept by the store only: documents this one is linked with (payments), the payment mechanism.
        public List<string> Related = new List<string>();
        public string PaymentMechanism = "";
    }

    public class cTable
    {
        public bool int_Error;
        public string int_ErrorDesc = "";
        public string Code = "", Description = "", SaftCode = "";
        [XmlAttribute] public string Tabela = "";
    }

    public class cSaldoCliente
    {
        public bool int_Error;
        public string int_ErrorDesc = "";
        public string Codigo = "", Descricao = "", DataSaldo = "";
        public decimal Saldo;
    }

    /// <summary>One movement of a client's statement.</summary>
    public class cExtractoLinha
    {
        public string Data = "", Tipo = "", TipoDesc = "", Numero = "", DocId = "", Natureza = "";
        public decimal Total, Saldo;
    }

    public class cExtracto
    {
        public bool int_Error;
        public string int_ErrorDesc = "";
        public string Codigo = "", Descricao = "", DataSaldo = "";
        public decimal SaldoInicial, SaldoFinal;
        public List<cExtractoLinha> Linhas = new List<cExtractoLinha>();
    }

    public class cEquivalentItem
    {
        public string Id = "", ProductName = "", ProductDescription = "";
        public decimal CurrentStock;
        public int Order;
    }

    /// <summary>A base item with the items the back office holds as its equivalents.</summary>
    public class cEquivalentItemBase
    {
        public string Id = "", ProductName = "", ProductDescription = "";
        public decimal CurrentStock;
        public int Interact;
        public List<cEquivalentItem> Equivalents = new List<cEquivalentItem>();
    }

    public class cEquivalentItemsCOL : IEnumerable
    {
        public bool int_Error;
        public string int_ErrorDesc = "";
        public List<cEquivalentItemBase> Items = new List<cEquivalentItemBase>();
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    /// <summary>A pair of equivalent items, as the back office's table keeps it.</summary>
    public class cEquivalencia
    {
        [XmlAttribute] public string Base = "";
        [XmlAttribute] public string Equivalente = "";
        [XmlAttribute] public int Ordem;
    }
}
