using System;

namespace ObbeRix
{
    /// <summary>
    /// Body of the change-state operations: the new state (finalized, deleted, canceled, settled,
    /// unsettled), a message and, when settling, the payment mechanism. The fields are passed by ref
    /// to the back office. Each document kind has its own root element, as in ObbeRix.cs.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name = "invoice", Namespace = "")]
    public class invoice_changestate
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 0)]
        public string state = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 1)]
        public string message = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 2)]
        public string payment_mechanism = "";
    }

    [System.Runtime.Serialization.DataContractAttribute(Name = "invoice_receipt", Namespace = "")]
    public class invoice_receipt_changestate : invoice_changestate { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "simplified_invoice", Namespace = "")]
    public class simplified_invoice_changestate : invoice_changestate { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "credit_note", Namespace = "")]
    public class credit_note_changestate : invoice_changestate { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "debit_note", Namespace = "")]
    public class debit_note_changestate : invoice_changestate { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "transport", Namespace = "")]
    public class transport_changestate : invoice_changestate { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "shipping", Namespace = "")]
    public class shipping_changestate : invoice_changestate { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "devolution", Namespace = "")]
    public class devolution_changestate : invoice_changestate { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "quote", Namespace = "")]
    public class quote_changestate : invoice_changestate { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "proforma", Namespace = "")]
    public class proforma_changestate : invoice_changestate { }
}
