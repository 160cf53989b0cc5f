using System;
using System.Reflection;
using CyveVel;

// eInvoicingExample <Processa_ method> <its arguments in IeInvoicing's order>
// e.g. eInvoicingExample Processa_Invoice_eSPap 127.0.0.1,14330 Verba0001 sa x doc.pdf FT 1 2025 ft1.xml false "" "" "" "" false
// Calls the method by name, as a COM host does through IDispatch, and prints what it returns.
static class eInvoicingExample
{
    static void Main(string[] a)
    {
        MethodInfo m = typeof(IeInvoicing).GetMethod(a[0]);
        ParameterInfo[] p = m.GetParameters();
        object[] args = new object[p.Length];
        for (int i = 0; i < p.Length; i++)
            args[i] = p[i].ParameterType == typeof(bool) ? (object)bool.Parse(a[i + 1]) : a[i + 1];
        Console.WriteLine(m.Invoke(new eInvoicing(), args));
    }
}
