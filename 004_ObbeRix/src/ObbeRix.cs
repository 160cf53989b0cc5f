/*
 * Plain data types that a DataContractSerializer maps to and from XML with no namespace: client
 * balances and account statements, clients with a nested preferred contact, taxes, several shapes
 * of product line, equivalence lists, invoice-like documents, receipts, filters, paging results,
 * partial payments and code/description lookup records. The types hold no logic and share no
 * state; they are linked only by nesting, so client is reused inside invoice, message and receipt,
 * tax inside every product shape, and item_discountex inside item and item_client. Each invoice
 * subclass adds no members and only changes the XML element name around the same invoice members.
 * Several distinct types map to the same XML name, so the type a caller hands to the serializer
 * decides how a payload is read.
 */
using System;
using System.Collections.Generic;

namespace ObbeRix
{
    /// <summary>
    /// Without Order values the serializer writes members in ordinal name order, so the element
    /// order here is Balance, BalanceDate, ClientID, ClientName. BalanceDate is a plain string and
    /// is passed through as received, with no date parsing or format check.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "")]
    public class client_balance
    {
        /// <summary>
        /// The initializers only run when code calls new. On deserialization the serializer creates
        /// the object without running them, so a field whose element is absent stays null rather
        /// than an empty string, and IsRequired = false means no error is raised for the absence.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string ClientID = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string ClientName = "";
        /// <summary>
        /// Decimal members are read and written as xs:decimal text, independent of the current
        /// culture, so a value such as 1234.50 keeps its dot separator.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public Decimal Balance = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string BalanceDate = "";
    }

    /// <summary>
    /// With no Order set, the ordinal name sort gives the element order DocBalance, DocDate, DocID,
    /// DocNature, DocNumber, DocTotal, DocType, DocTypeDescription. A peer that sends these
    /// elements in another order can have some of them skipped, because the serializer reads
    /// members in its own fixed order.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "")]
    public class statement_item
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string DocDate = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string DocType = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string DocTypeDescription = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string DocNumber = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string DocID = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public Decimal DocTotal = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string DocNature = "";
        /// <summary>
        /// DocBalance and DocTotal are stored independently, and nothing in this type derives one
        /// from the other.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public Decimal DocBalance = 0;
    }
    /// <summary>
    /// The Name gives the collection element when it is the root; each entry is written under the
    /// statement_item contract name.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "statement_items")]
    public class statement_items : System.Collections.Generic.List<statement_item> { }

    /// <summary>
    /// Ordinal sorting puts upper-case letters before lower-case ones, so the members are written
    /// as BalanceDate, ClientID, ClientName, ClosingBalance, OpeningBalance and then balanceDetail
    /// last.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "")]
    public class account_statement
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string ClientID = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string ClientName = "";
        /// <summary>
        /// OpeningBalance and ClosingBalance are stored as given; nothing here sums balanceDetail
        /// to check or derive either one.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public Decimal OpeningBalance = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public Decimal ClosingBalance = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string BalanceDate = "";
        /// <summary>
        /// A new statement holds an empty list, but a deserialized one whose payload omits the
        /// element holds null, so readers should test for null before iterating.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public statement_items balanceDetail = new statement_items();
    }
    /// <summary>
    /// Members are written in ordinal order (email, name, phone), since no Order is given.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "")]
    public class preferred_contact
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string name = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string email = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string phone = "";
    }
    // Clients

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "")]
    public class client
    {
        /// <summary>
        /// The Order values 0 to 16 fix the element order to the declaration order, id first and
        /// login last. On reading, elements must arrive in this order for every one of them to be
        /// picked up.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 0)]
        public string id = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 1)]
        public string name = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 2)]
        public string code = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 3)]
        public string language = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 4)]
        public string email = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 5)]
        public string address = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 6)]
        public string city = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 7)]
        public string postal_code = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 8)]
        public string country = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 9)]
        public string fiscal_id = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 10)]
        public string website = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 11)]
        public string phone = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 12)]
        public string fax = "";
        /// <summary>
        /// Each new client gets its own empty preferred_contact, so filling it in on one client
        /// never touches another.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 13)]
        public preferred_contact preferred_contact = new preferred_contact();
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 14)]
        public string observations = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 15)]
        public string send_options = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 16)]
        public string login = "";
        /// <summary>
        /// No DataMember attribute is set, so this field is never written or read by the
        /// serializer; it keeps its value only within the process that set it.
        /// </summary>
        public string save = "";
    }

    /// <summary>
    /// A list of client written under the element name clients, with one entry per client contract.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "clients")]
    public class clients : System.Collections.Generic.List<client> { }

    //Taxes

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "")]
    public class tax
    {
        /// <summary>
        /// Members follow Order 0 to 4. value is a Decimal, while default_tax is a string, so any
        /// flag meaning it carries is left to the code that reads it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 0)]
        public string id = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 1)]
        public string name = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 2)]
        public Decimal value = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 3)]
        public string region = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 4)]
        public string default_tax = "";
    }

    /// <summary>
    /// Collection contract for tax entries, written under the element name taxes.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "taxes")]
    public class taxes : System.Collections.Generic.List<tax> { }

    // Products and Services

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "", Name = "item")]
    public class item
    {
        /// <summary>
        /// The Order values keep the declaration order. The amount members (subtotal, taxamount,
        /// discount_amount, total) are stored values only; nothing in this type computes them from
        /// unit_price, quantity, tax or discount, so they hold whatever the sender or the caller
        /// set.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 0)]
        public string id = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 1)]
        public string name = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 2)]
        public string description = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 3)]
        public Decimal unit_price = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 4)]
        public string unit = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 5)]
        public Decimal quantity = 0;
        /// <summary>
        /// Every new item gets its own tax instance, so changing the tax on one line does not alter
        /// another line.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 6)]
        public tax tax = new tax();
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 7)]
        public Decimal discount = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 8)]
        public Decimal subtotal = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 9)]
        public Decimal taxamount = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 10)]
        public Decimal discount_amount = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 11)]
        public Decimal total = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 12)]
        public Decimal unit_weight = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 13)]
        public string line_note = "";
        /// <summary>
        /// With no initializer this member is null on a new item and is then written as an element
        /// marked nil; readers must test it for null before use.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 14)]
        public item_discountex discount_ex;
    }

    // Products and Services

    [System.Runtime.Serialization.DataContractAttribute(Name = "discount_ex", Namespace = "")]
    public class item_discountex
    {
        /// <summary>
        /// Three separate Decimal values with no calculation here. Nothing in this type combines
        /// them with the discount member of item or item_client.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 0)]
        public Decimal disc_per_1 = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 1)]
        public Decimal disc_per_2 = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 2)]
        public Decimal disc_per_3 = 0;
    }

    /// <summary>
    /// This type shares the contract name item with the item class, so both write the same root
    /// element, but their member lists differ. item_pro places tax at Order 5, where item places
    /// quantity. Which fields are filled on reading depends on which of the two types the
    /// serializer was created for.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name = "item", Namespace = "")]
    public class item_pro
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 0)]
        public string id = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 1)]
        public string name = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 2)]
        public string description = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 3)]
        public Decimal unit_price = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 4)]
        public string unit = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 5)]
        public tax tax = new tax();
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 6)]
        public Decimal unit_weight = 0;
    }

    /// <summary>
    /// Adds stock, duties and group, family and sub-sub-family codes with their descriptions to the
    /// basic product fields, in the declared Order 0 to 14.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name = "item_ex", Namespace = "")]
    public class item_ex
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 0)]
        public string id = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 1)]
        public string name = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 2)]
        public string description = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 3)]
        public Decimal unit_price = 0;
        /// <summary>
        /// current_stock and tax_duties are plain Decimals carried as received; nothing here checks
        /// or adjusts them.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 4)]
        public Decimal current_stock = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 5)]
        public Decimal tax_duties = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 6)]
        public string unit = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 7)]
        public tax tax = new tax();
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 8)]
        public string product_group = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 9)]
        public string product_group_description = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 10)]
        public string product_family = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 11)]
        public string product_family_description = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 12)]
        public string product_subsubfamily = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 13)]
        public string product_subsubfamily_description = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 14)]
        public Decimal unit_weight = 0;
    }


    /// <summary>
    /// The same first fifteen members as item_ex in the same Order, followed by discount, onsale
    /// and discount_ex at Order 15 to 17.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name = "item_client", Namespace = "")]
    public class item_client
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 0)]
        public string id = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 1)]
        public string name = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 2)]
        public string description = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 3)]
        public Decimal unit_price = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 4)]
        public Decimal current_stock = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 5)]
        public Decimal tax_duties = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 6)]
        public string unit = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 7)]
        public tax tax = new tax();
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 8)]
        public string product_group = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 9)]
        public string product_group_description = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 10)]
        public string product_family = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 11)]
        public string product_family_description = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 12)]
        public string product_subsubfamily = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 13)]
        public string product_subsubfamily_description = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 14)]
        public Decimal unit_weight = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 15)]
        public Decimal discount = 0;
        /// <summary>
        /// onsale is written as an xs:boolean, so on reading it accepts the text forms true, false,
        /// 1 and 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 16)]
        public bool onsale = false;
        /// <summary>
        /// Null unless set, like the same member on item, and written as a nil element when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 17)]
        public item_discountex discount_ex;
    }

    /// <summary>
    /// List of item written under the collection name items.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "items")]
    public class items : System.Collections.Generic.List<item> { }

    /// <summary>
    /// This type uses the same collection name items as the items class. Its entries are named
    /// after the item_pro contract, which is also item, so both collections give the same outer XML
    /// and differ only in the members of each entry.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "items")]
    public class items_pro : System.Collections.Generic.List<item_pro> { }

    /// <summary>
    /// List of item_ex entries written under the element name items_ex.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "items_ex")]
    public class items_ex : System.Collections.Generic.List<item_ex> { }

    /// <summary>
    /// List of item_client entries written under the element name items_client.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "items_client")]
    public class items_client : System.Collections.Generic.List<item_client> { }

    /// <summary>
    /// The contract name is item_equiv_item. Entries of this type sit inside the equivitems list of
    /// probase.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name = "item_equiv_item", Namespace = "")]
    public class pro_equiv
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 0)]
        public string id = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 1)]
        public string name = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 2)]
        public string description = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 3)]
        public Decimal current_stock = 0;
        /// <summary>
        /// This member shares Order 3 with current_stock. Within an equal Order the serializer
        /// sorts members by name, so current_stock is written before order.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 3)]
        public int order = 0;
    }
    /// <summary>
    /// Collection of pro_equiv entries named item_equiv_items; it is the type of the equivitems
    /// member in probase.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "item_equiv_items")]
    public class pro_equivcol : System.Collections.Generic.List<pro_equiv> { }

    /// <summary>
    /// One product with its list of equivalent products in equivitems. The members run in Order 0
    /// to 5, so the nested list comes last.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name = "item_equiv", Namespace = "")]
    public class probase
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 0)]
        public string id = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 1)]
        public string name = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 2)]
        public string description = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 3)]
        public Decimal current_stock = 0;
        /// <summary>
        /// interact is a plain int that nothing here reads or sets beyond its zero default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 4)]
        public int interact = 0;
        /// <summary>
        /// Empty on a new instance; null after deserializing a payload that omits the element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 5)]
        public pro_equivcol equivitems = new pro_equivcol();
    }
    /// <summary>
    /// Collection of probase entries written under the element name items_equiv.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "items_equiv")]
    public class probase_col : System.Collections.Generic.List<probase> { }

    // Invoices

    [System.Runtime.Serialization.DataContractAttribute(Name = "invoice", Namespace = "")]
    public class invoice
    {
        /// <summary>
        /// The members run in Order 0 to 26. Every invoice subclass below reuses this exact list,
        /// so adding, removing or renumbering a member here changes the XML of all of them at once.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 0)]
        public string id = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 1)]
        public string status = "";
        /// <summary>
        /// archived is a string here, while receipt carries archived as a bool, so the two types
        /// accept different text for the same element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 2)]
        public string archived = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 3)]
        public string type = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 4)]
        public string sequence_number = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 5)]
        public string date = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 6)]
        public string due_date = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 7)]
        public string reference = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 8)]
        public string observations = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 9)]
        public string retention = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 10)]
        public string permalink = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 11)]
        public string saft_hash = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 12)]
        public string sequence_id = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 13)]
        public string manual_sequence_number = "";
        /// <summary>
        /// The whole client contract is nested here, including preferred_contact. A new invoice
        /// gets a fresh client object, and a deserialized one gets whatever the payload held, or
        /// null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 14)]
        public client client = new client();
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 15)]
        public string currency = "";
        /// <summary>
        /// Line entries use the item contract, so each line carries its own tax and optional
        /// discount_ex.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 16)]
        public items items = new items();
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 17)]
        public string tax_exemption = "";
        /// <summary>
        /// sum, discount, before_taxes, taxes and total are stored as given. Nothing here adds up
        /// the items or applies the discount to fill them.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 18)]
        public Decimal sum = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 19)]
        public Decimal discount = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 20)]
        public Decimal before_taxes = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 21)]
        public Decimal taxes = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 22)]
        public Decimal total = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 23)]
        public string mb_reference = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 24)]
        public string message = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 25)]
        public string state = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 26)]
        public string payment_mechanism = "";
    }

    /// <summary>
    /// This subclass adds no members. When serialized, its root element is named invoice_receipt
    /// and holds the inherited invoice members, since a derived type's base members come first.
    /// Each subclass below follows the same pattern with its own element name.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name = "invoice_receipt", Namespace = "")]
    public class invoice_receipt : invoice { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "simplified_invoice", Namespace = "")]
    public class simplified_invoice : invoice { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "credit_note", Namespace = "")]
    public class credit_note : invoice { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "debit_note", Namespace = "")]
    public class debit_note : invoice { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "transport", Namespace = "")]
    public class transport : invoice { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "shipping", Namespace = "")]
    public class shipping : invoice { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "devolution", Namespace = "")]
    public class devolution : invoice { }

    [System.Runtime.Serialization.DataContractAttribute(Name = "quote", Namespace = "")]
    public class quote : invoice { }

    /// <summary>
    /// Like the other subclasses, proforma only gives the invoice member set the element name
    /// proforma.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name = "proforma", Namespace = "")]
    public class proforma : invoice { }

    /// <summary>
    /// No Order is given, so ordinal sorting gives the element order bcc, body, cc, client,
    /// subject. The nested client is the full client contract.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name = "message", Namespace = "")]
    public class message
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public client client = new client();
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string subject = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string body = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string cc = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string bcc = "";
    }
    /// <summary>
    /// List of invoice entries named invoices; it is also the type of the invoices member in
    /// client_invoices.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "invoices")]
    public class invoices : System.Collections.Generic.List<invoice> { }
    /// <summary>
    /// Each plural collection here pairs with one invoice subclass and wraps its entries in the
    /// matching plural element name.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "invoice_receipts")]
    public class invoice_receipts : System.Collections.Generic.List<invoice_receipt> { }
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "simplified_invoices")]
    public class simplified_invoices : System.Collections.Generic.List<simplified_invoice> { }
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "credit_notes")]
    public class credit_notes : System.Collections.Generic.List<credit_note> { }
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "debit_notes")]
    public class debit_notes : System.Collections.Generic.List<debit_note> { }
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "transports")]
    public class transports : System.Collections.Generic.List<transport> { }
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "shippings")]
    public class shippings : System.Collections.Generic.List<shipping> { }
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "devolutions")]
    public class devolutions : System.Collections.Generic.List<devolution> { }
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "quotes")]
    public class quotes : System.Collections.Generic.List<quote> { }
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "proformas")]
    public class proformas : System.Collections.Generic.List<proforma> { }

    // Receipts

    [System.Runtime.Serialization.DataContractAttribute(Name = "receipt", Namespace = "")]
    public class receipt
    {
        /// <summary>
        /// The members run in Order 0 to 16. Unlike invoice, this type has no items list, and its
        /// archived member is a bool.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 0)]
        public string id = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 1)]
        public string status = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 2)]
        public bool archived = false;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 3)]
        public string type = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 4)]
        public string sequence_number = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 5)]
        public string date = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 6)]
        public string due_date = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 7)]
        public string observations = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 8)]
        public string retention = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 9)]
        public string permalink = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 10)]
        public Decimal sum = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 11)]
        public Decimal discount = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 12)]
        public Decimal before_taxes = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 13)]
        public Decimal taxes = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 14)]
        public Decimal total = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 15)]
        public string currency = "";
        /// <summary>
        /// No initializer, so a new receipt has a null client, written as a nil element until a
        /// client is assigned.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 16)]
        public client client;
    }

    /// <summary>
    /// A single-string option wrapper; opts lists of these make up the filter members.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "")]
    public class opt
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false)]
        public string option = "";

        /// <summary>
        /// The parameterless constructor lets callers build an empty opt; the serializer itself
        /// does not call it when reading.
        /// </summary>
        public opt() { }
        /// <summary>
        /// Stores the given text as-is, including null or empty, with no check.
        /// </summary>
        public opt(string iopt) { option = iopt; }
    }

    /// <summary>
    /// No Name is set, so when an opts list is a member its element takes the member name, such as
    /// status or by_type.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "")]
    public class opts : System.Collections.Generic.List<opt>
    {
    }

    /// <summary>
    /// Three option lists, each empty on a new filter. An empty list is written as an empty
    /// element, while a null list is written as nil.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "")]
    public class filter
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 0)]
        public opts status = new opts();
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 1)]
        public opts by_type = new opts();
        /// <summary>
        /// The member name archieved is also the XML element name, because no Name overrides it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Order = 2)]
        public opts archieved = new opts();
    }

    [System.Runtime.Serialization.DataContractAttribute(Name = "results", Namespace = "")]
    public class results
    {
        /// <summary>
        /// Each Name matches its field name, so renaming a field leaves the XML unchanged. All five
        /// values are ints that default to 0 when absent, since value types start at zero even
        /// though initializers do not run.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Name = "current_page", Order = 0)]
        public int current_page = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Name = "entries", Order = 1)]
        public int entries = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Name = "total_entries", Order = 2)]
        public int total_entries = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Name = "total_pages", Order = 3)]
        public int total_pages = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Name = "per_page", Order = 4)]
        public int per_page = 0;
    }

    [System.Runtime.Serialization.DataContractAttribute(Name = "client_invoices", Namespace = "")]
    public class client_invoices
    {
        /// <summary>
        /// IsRequired = true makes deserialization fail with a SerializationException if results is
        /// missing, unlike every other member in this document.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Name = "results", Order = 0)]
        public results results = new results();
        /// <summary>
        /// The field is called invoice but its Name makes the element invoices, so the XML and the
        /// C# names differ here.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false , Name = "invoices",  Order = 1)]
        public invoices invoice = new invoices();
    }

    /// <summary>
    /// No Order is given, so ordinal sorting gives the element order amount, note, payment_date,
    /// payment_mechanism, serie.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name = "partial_payment", Namespace = "")]
    public class partial_payment
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Name = "payment_mechanism")]
        public string payment_mechanism = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Name = "note")]
        public string note = "";
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Name = "serie")]
        public string serie = "";
        /// <summary>
        /// amount is a Decimal, and payment_date is a string that is carried without parsing.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Name = "amount")]
        public Decimal amount = 0;
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = false, Name = "payment_date")]
        public string payment_date = "";
    }

    /// <summary>
    /// The class name table differs from its contract name record. Without Order, code comes before
    /// description by name.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Namespace ="", Name="record")]
    public class table
    {
        [System.Runtime.Serialization.DataMember(IsRequired=false)]
        public string code = "";
        [System.Runtime.Serialization.DataMember(IsRequired=false)]
        public string description = "";
    }
    /// <summary>
    /// This collection and tablesaft both use the name records, and their entries are both named
    /// record. Only the element type given to the serializer decides whether saft_code is read.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "records")]
    public class tables : System.Collections.Generic.List<table>{ }
    /// <summary>
    /// This collection holds record_saft entries, which carry the extra saft_code member.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContract(Namespace = "", Name = "records")]
    public class tablesaft : System.Collections.Generic.List<record_saft>{ }

    /// <summary>
    /// The same record name as table, with saft_code added at Order 2 after code and description.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Namespace = "", Name = "record")]
    public class record_saft
    {
        [System.Runtime.Serialization.DataMember(IsRequired = false, Order = 0)]
        public string code = "";
        [System.Runtime.Serialization.DataMember(IsRequired = false, Order = 1)]
        public string description = "";
        [System.Runtime.Serialization.DataMember(IsRequired = false, Order = 2)]
        public string saft_code = "";
    }
}
