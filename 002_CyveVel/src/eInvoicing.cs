/*
 * Loads one sales document from SQL Server by type, number and year, writes it as an XML file
 * through shared generators, optionally signs that file, and optionally sends it through one of
 * three web-service clients (cESPAP, cSaphetyCommunication / cSaphetyCommunication2, cYetSpace),
 * all as COM-callable entry points. Every entry point follows the same path: set isVerba from the
 * database name, open a new connection held in the conn field, fill a DataTable with the query
 * from getSQLStatement, pass the rows to doInvoice_eSPap, doDebitNote_eSPap or doCreditNote_eSPap,
 * then sign and send the file at xmlfilename. Credit-note entry points first read
 * TipoMoradaNotaCredito from eInv_Config and pass it to getSQLStatement. Exceptions raised inside
 * the try block are returned as strings prefixed with exp_ rather than thrown, and the connection
 * is closed and disposed in finally.
 */
using System;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace CyveVel
{
    [Guid("BFCD41D7-784B-41D3-85AE-FBB7B173B64E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(eInvoicing_Events))]
    public partial class eInvoicing : IeInvoicing
    {
        /// <summary>
        /// Every entry point replaces this field with a new connection and disposes it in its
        /// finally block. Calls on one instance must therefore not overlap, because a second call
        /// would overwrite the connection the first one is still using.
        /// </summary>
        private SqlConnection conn;

        /// <summary>
        /// Returns "" when the XML is built, and signed if asked, but not sent. When sent, it
        /// returns the string from ProcessDocumentCountry, or exp_ plus the message id when that
        /// string is blank. Any exception inside the try becomes exp_ plus its message.
        /// </summary>
        public string Processa_Invoice_eSPap(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string wsuid, string wspwd, string sslpwd, bool assinaxml)
        {
            string RetVal = "";
            // A null db throws here, before the try, so the COM client gets an exception instead
            // of exp_ text. The match is case-insensitive after trimming, so " VerbaX" matches.
            isVerba = db.ToLower().Trim().StartsWith("verba");
            // The query text is obtained after isVerba is assigned and before any connection is
            // created.
            string strSql = getSQLStatement();

            conn = new SqlConnection();
            // ConnStrManual runs outside the try, so an exception here reaches the COM caller
            // directly and the finally block never runs.
            conn.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
            try
            {
                // If Open fails, the catch turns the error into exp_ text; calling Close in
                // finally on a connection that never opened does nothing.
                conn.Open();

                DataTable moDt = new System.Data.DataTable();

                SqlCommand cmd = new SqlCommand(strSql);

                cmd.Connection = conn;
                // With an explicit Size, SqlClient sends at most that many characters of a string
                // value, so a numero of "123456789" is sent as "12345678". A null argument leaves
                // the parameter without a value, and the resulting SqlException comes back as exp_
                // text.
                cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                cmd.Parameters.Add("@numero", SqlDbType.VarChar, 8).Value = numero;
                cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = ano;

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                // Fill leaves an already open connection open, so the finally block is still the
                // one place it is closed.
                da.Fill(moDt);

                // Zero rows means no document matched; the caller gets the fixed text exp_Não
                // existem registos! ("no records exist") and no file is written.
                if (moDt.Rows.Count > 0)
                {
                    // Writes the XML at xmlfilename. Signing and sending both read that same path,
                    // so this must run first.
                    doInvoice_eSPap(moDt, pdffilename, xmlfilename, false);

                    if (assinaxml)
                    {
                        // A new signer is created per call and initialised with the same database
                        // credentials plus sslpwd before it signs.
                        cSign s = new cSign();
                        s.Init(server, db, uid, pwd, sslpwd);
                        // Signing happens before sending, so when both flags are set the file that
                        // is sent is the signed one.
                        s.SignFile(xmlfilename, true);
                    }

                    if (sendWS)
                    {
                        cESPAP e = new cESPAP();
                        string msgid = "";
                        // Country "PT" and document kind "INVOICE" are fixed for this entry point;
                        // msgid is filled through the ref argument.
                        RetVal = e.ProcessDocumentCountry(endPointAddress, wsuid, wspwd, "PT", "INVOICE", xmlfilename, ref msgid);
                        // A blank result counts as success, and the message id is returned with
                        // the same exp_ prefix used for errors. For example, a result of "  " with
                        // msgid "42" gives "exp_42".
                        if (RetVal.Trim().Length == 0)
                        { RetVal = string.Format("exp_{0}", msgid); }
                    }

                }
                else
                {
                    RetVal = string.Format("exp_Não existem registos!");
                }
            }
            catch (Exception ex)
            {
                // Any failure in loading, generation, signing or sending ends here, so a partly
                // written or signed file may remain on disk while the caller only receives exp_
                // plus the message.
                RetVal = string.Format("exp_{0}", ex.Message);
            }
            finally
            {
                // Close and Dispose run on every path that entered the try. The field still
                // references the disposed connection until the next call replaces it.
                conn.Close();
                conn.Dispose();
            }

            return RetVal;
        }


        /// <summary>
        /// Same flow as Processa_Invoice_eSPap, except that rows go to doDebitNote_eSPap and the
        /// document kind sent is "DEBIT_NOTE".
        /// </summary>
        public string Processa_DebitNote_eSPap(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string wsuid, string wspwd, string sslpwd, bool assinaxml)
        {
            string RetVal = "";
            // Assigned before getSQLStatement is called, as in the invoice entry point; a null db
            // throws here, outside the try.
            isVerba = db.ToLower().Trim().StartsWith("verba");
            string strSql = getSQLStatement();

            conn = new SqlConnection();
            conn.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
            try
            {
                conn.Open();

                DataTable moDt = new System.Data.DataTable();

                SqlCommand cmd = new SqlCommand(strSql);

                cmd.Connection = conn;
                cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                cmd.Parameters.Add("@numero", SqlDbType.VarChar, 8).Value = numero;
                cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = ano;

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                // The same getSQLStatement query and the same three parameters are used as for
                // invoices. The rows passed to doDebitNote_eSPap are whatever that query returns
                // for the given type, number and year.
                da.Fill(moDt);


                if (moDt.Rows.Count > 0)
                {
                    // Generation writes xmlfilename before the optional signing and sending steps
                    // read it.
                    doDebitNote_eSPap(moDt, pdffilename, xmlfilename, false);

                    if (assinaxml)
                    {
                        cSign s = new cSign();
                        s.Init(server, db, uid, pwd, sslpwd);
                        s.SignFile(xmlfilename, true);
                    }

                    if (sendWS)
                    {
                        cESPAP e = new cESPAP();
                        string msgid = "";
                        // Only the document-kind argument differs from the invoice entry point; a
                        // blank result is turned into exp_ plus msgid below.
                        RetVal = e.ProcessDocumentCountry(endPointAddress, wsuid, wspwd, "PT", "DEBIT_NOTE", xmlfilename, ref msgid);
                        if (RetVal.Trim().Length == 0)
                        { RetVal = string.Format("exp_{0}", msgid); }
                    }
                }
                else
                {
                    RetVal = string.Format("exp_Não existem registos!");
                }
            }
            catch (Exception ex)
            {
                // Errors are reported as exp_ plus the exception message, in the same form as the
                // invoice path.
                RetVal = string.Format("exp_{0}", ex.Message);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return RetVal;
        }



        /// <summary>
        /// Credit-note variant: before the main query, it reads an address-type setting from
        /// eInv_Config and passes it to getSQLStatement. The rest matches the invoice flow, with
        /// doCreditNote_eSPap and document kind "CREDIT_NOTE".
        /// </summary>
        public string Processa_CreditNote_eSPap(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string wsuid, string wspwd, string sslpwd, bool assinaxml)
        {
            string RetVal = "";
            isVerba = db.ToLower().Trim().StartsWith("verba");
            conn = new SqlConnection();
            conn.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
            try {
                conn.Open();

                // Default used when eInv_Config cannot be read or has no rows.
                int iTipoMoradaNotaCredito = 3;

                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();

                cmd.Connection = conn;
                // The query has no WHERE clause, so only the first row returned is used; any
                // further rows are ignored.
                cmd.CommandText = "Select TipoMoradaNotaCredito from eInv_Config ";
                // Failures here, such as a missing table or column, are caught and discarded so
                // the credit note can still be produced with the default value of 3.
                try {
                    var dr = cmd.ExecuteReader();                    
                    if (dr.Read()) {
                        iTipoMoradaNotaCredito = MainMod.drint(dr["TipoMoradaNotaCredito"]);
                    }
                    // The reader is closed before the next command runs on the same connection,
                    // because a SqlConnection without multiple active result sets allows only one
                    // open reader at a time.
                    dr.Close();
                    dr.Dispose();
                } catch (Exception ex) { }

                // The integer overload receives the setting read above, or 3 if that read failed
                // or returned no rows.
                string strSql = getSQLStatement(iTipoMoradaNotaCredito);

                DataTable moDt = new System.Data.DataTable();

                // The command variable is replaced by a new one that carries the main query and
                // its parameters; the earlier command is not reused.
                cmd = new SqlCommand(strSql);

                cmd.Connection = conn;
                cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                cmd.Parameters.Add("@numero", SqlDbType.VarChar, 8).Value = numero;
                cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = ano;

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                da.Fill(moDt);


                if (moDt.Rows.Count > 0)
                {
                    // Generation must finish before signing and sending, because both read the
                    // file at xmlfilename.
                    this.doCreditNote_eSPap(moDt, pdffilename, xmlfilename, false);

                    if (assinaxml)
                    {
                        cSign s = new cSign();
                        s.Init(server, db, uid, pwd, sslpwd);
                        s.SignFile(xmlfilename, true);
                    }

                    if (sendWS)
                    {
                        cESPAP e = new cESPAP();
                        string msgid = "";
                        // A blank result from the service is treated as success and returned as
                        // exp_ plus msgid.
                        RetVal = e.ProcessDocumentCountry(endPointAddress, wsuid, wspwd, "PT", "CREDIT_NOTE", xmlfilename, ref msgid);
                        if (RetVal.Trim().Length == 0)
                        { RetVal = string.Format("exp_{0}", msgid); }
                    }
                }
                else
                {
                    RetVal = string.Format("exp_Não existem registos!");
                }

            } catch (Exception ex) {
                // An error in the main query or in generation ends up here. An error in the config
                // read does not, because it was already swallowed above.
                RetVal = string.Format("exp_{0}", ex.Message);
            } finally {
                conn.Close();
                conn.Dispose();
            }
            return RetVal;
        }




        /// <summary>
        /// Builds the XML with the same doInvoice_eSPap generator as the other invoice entry
        /// points, but sends it through cSaphetyCommunication using a token, an entity key and a
        /// receiver. On success it returns ""; on failure it returns exp_ plus the collected
        /// service errors.
        /// </summary>
        public string Processa_Invoice_Saphety(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string authToken, string entityKey, string Saphety_Receiver, string sslpwd, bool assinaxml)
        {
            string RetVal = "";
            isVerba = db.ToLower().Trim().StartsWith("verba");
            string strSql = getSQLStatement();

            conn = new SqlConnection();
            conn.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
            try
            {
                conn.Open();

                DataTable moDt = new System.Data.DataTable();

                SqlCommand cmd = new SqlCommand(strSql);

                cmd.Connection = conn;
                cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                cmd.Parameters.Add("@numero", SqlDbType.VarChar, 8).Value = numero;
                cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = ano;

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                // The query and its parameters are the same as in Processa_Invoice_eSPap; only the
                // sending step differs.
                da.Fill(moDt);

                if (moDt.Rows.Count > 0)
                {
                    // The XML is produced by the same generator as the other invoice paths, so the
                    // file sent here has the same content.
                    doInvoice_eSPap(moDt, pdffilename, xmlfilename, false);

                    if (assinaxml)
                    {
                        cSign s = new cSign();
                        s.Init(server, db, uid, pwd, sslpwd);
                        s.SignFile(xmlfilename, true);
                    }

                    if (sendWS)
                    {
                        cSaphetyCommunication s = new cSaphetyCommunication();
                        // A status of 1 is the only result treated as success; RetVal then stays
                        // "".
                        int iStatus = s.ReceiveMessage(endPointAddress, authToken, entityKey, Saphety_Receiver, xmlfilename);
                        if (iStatus != 1)
                        {
                            StringBuilder sbError = new StringBuilder();
                            // Errors are read from ErrorA1 starting at index 1 up to ErrorCount
                            // and joined with "<@>". For example, two errors "A" and "B" give
                            // "exp_A<@>B". A failed status with zero errors gives just "exp_".
                            for (int i = 1; i <= s.ErrorCount(); i++)
                            {
                                if (i > 1) sbError.Append("<@>");
                                sbError.Append(s.ErrorA1()[i]);
                            }
                            RetVal = string.Format("exp_{0}", sbError.ToString());
                        }
                    }

                }
                else
                {
                    RetVal = string.Format("exp_Não existem registos!");
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including any thrown by the service client, are returned as exp_
                // plus the message rather than in the <@>-joined form.
                RetVal = string.Format("exp_{0}", ex.Message);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return RetVal;
        }


        /// <summary>
        /// Debit-note counterpart of Processa_Invoice_Saphety: rows go to doDebitNote_eSPap and the
        /// file goes through the same ReceiveMessage call. The call itself carries no document-kind
        /// argument.
        /// </summary>
        public string Processa_DebitNote_Saphety(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string authToken, string entityKey, string Saphety_Receiver, string sslpwd, bool assinaxml)
        {
            string RetVal = "";
            isVerba = db.ToLower().Trim().StartsWith("verba");
            string strSql = getSQLStatement();

            conn = new SqlConnection();
            conn.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
            try
            {
                conn.Open();

                DataTable moDt = new System.Data.DataTable();

                SqlCommand cmd = new SqlCommand(strSql);

                cmd.Connection = conn;
                cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                cmd.Parameters.Add("@numero", SqlDbType.VarChar, 8).Value = numero;
                cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = ano;

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                da.Fill(moDt);


                if (moDt.Rows.Count > 0)
                {
                    doDebitNote_eSPap(moDt, pdffilename, xmlfilename, false);

                    if (assinaxml)
                    {
                        cSign s = new cSign();
                        s.Init(server, db, uid, pwd, sslpwd);
                        s.SignFile(xmlfilename, true);
                    }

                    if (sendWS)
                    {
                        cSaphetyCommunication s = new cSaphetyCommunication();
                        // Success is still signalled only by a status of 1.
                        int iStatus = s.ReceiveMessage(endPointAddress, authToken, entityKey, Saphety_Receiver, xmlfilename);
                        if (iStatus != 1)
                        {
                            StringBuilder sbError = new StringBuilder();
                            // The 1-based loop and the "<@>" separator match the invoice variant,
                            // so callers can split every result of this family in the same way.
                            for (int i = 1; i <= s.ErrorCount(); i++)
                            {
                                if (i > 1) sbError.Append("<@>");
                                sbError.Append(s.ErrorA1()[i]);
                            }
                            RetVal = string.Format("exp_{0}", sbError.ToString());
                        }
                    }
                }
                else
                {
                    RetVal = string.Format("exp_Não existem registos!");
                }
            }
            catch (Exception ex)
            {
                RetVal = string.Format("exp_{0}", ex.Message);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return RetVal;
        }



        /// <summary>
        /// Credit-note counterpart of Processa_Invoice_Saphety. It first reads
        /// TipoMoradaNotaCredito from eInv_Config, falling back to 3, and passes that value to
        /// getSQLStatement.
        /// </summary>
        public string Processa_CreditNote_Saphety(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string authToken, string entityKey, string Saphety_Receiver, string sslpwd, bool assinaxml)
        {
            string RetVal = "";
            isVerba = db.ToLower().Trim().StartsWith("verba");
            conn = new SqlConnection();
            conn.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
            try
            {
                conn.Open();

                int iTipoMoradaNotaCredito = 3;

                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();

                cmd.Connection = conn;
                // Only the first row of eInv_Config is read; there is no filter.
                cmd.CommandText = "Select TipoMoradaNotaCredito from eInv_Config ";
                try
                {
                    var dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        iTipoMoradaNotaCredito = MainMod.drint(dr["TipoMoradaNotaCredito"]);
                    }
                    // The reader must be closed before the adapter runs its command on this
                    // connection.
                    dr.Close();
                    dr.Dispose();
                }
                catch (Exception ex) { }

                string strSql = getSQLStatement(iTipoMoradaNotaCredito);

                DataTable moDt = new System.Data.DataTable();

                cmd = new SqlCommand(strSql);

                cmd.Connection = conn;
                cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                cmd.Parameters.Add("@numero", SqlDbType.VarChar, 8).Value = numero;
                cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = ano;

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                da.Fill(moDt);


                if (moDt.Rows.Count > 0)
                {
                    this.doCreditNote_eSPap(moDt, pdffilename, xmlfilename, false);

                    if (assinaxml)
                    {
                        cSign s = new cSign();
                        s.Init(server, db, uid, pwd, sslpwd);
                        s.SignFile(xmlfilename, true);
                    }

                    if (sendWS)
                    {
                        cSaphetyCommunication s = new cSaphetyCommunication();
                        // The status-1 success rule and the "<@>"-joined error text below are the
                        // same as in the other entry points of this family.
                        int iStatus = s.ReceiveMessage(endPointAddress, authToken, entityKey, Saphety_Receiver, xmlfilename);
                        if (iStatus != 1)
                        {
                            StringBuilder sbError = new StringBuilder();
                            for (int i = 1; i <= s.ErrorCount(); i++)
                            {
                                if (i > 1) sbError.Append("<@>");
                                sbError.Append(s.ErrorA1()[i]);
                            }
                            RetVal = string.Format("exp_{0}", sbError.ToString());
                        }
                    }
                }
                else
                {
                    RetVal = string.Format("exp_Não existem registos!");
                }

            }
            catch (Exception ex)
            {
                RetVal = string.Format("exp_{0}", ex.Message);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
            return RetVal;
        }



        /// <summary>
        /// Builds the invoice XML and, when sendWS is set, sends it through cSaphetyCommunication2
        /// with a document type derived from the first row. It returns the service's document
        /// identifier without a prefix, "" when not sending, or exp_ plus an error. This entry
        /// point takes no assinaxml flag and never signs the file.
        /// </summary>
        public string Processa_Invoice_Saphety2(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string username, string password, string sslpwd)
        {
            string RetVal = "";
            isVerba = db.ToLower().Trim().StartsWith("verba");
            string strSql = getSQLStatement();

            conn = new SqlConnection();
            conn.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
            try
            {
                conn.Open();

                DataTable moDt = new System.Data.DataTable();

                SqlCommand cmd = new SqlCommand(strSql);

                cmd.Connection = conn;
                cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                cmd.Parameters.Add("@numero", SqlDbType.VarChar, 8).Value = numero;
                cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = ano;

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                da.Fill(moDt);
                
                if (moDt.Rows.Count > 0)
                {
                    // Only row 0 is read for the classification, seller country and seller ID, so
                    // all three come from the first row the query returns.
                    string strTipoDocPT = moDt.Rows[0]["TipoMovClassifica"].ToString();
                    string strSellerCountryISO = moDt.Rows[0]["AccountingSupplierParty_Country"].ToString();
                    // The seller tax identifier is the country code followed directly by the ID,
                    // for example "PT" and "500000000" give "PT500000000". A DBNull ID formats as
                    // an empty string, giving just "PT".
                    string strSellerTaxIdentifier = string.Format("{0}{1}", strSellerCountryISO,  moDt.Rows[0]["AccountingSupplierParty_ID"]);

                    string strDocumentType = "";
                    // String.Equals is ordinal and case-sensitive, so only "FS" and "FR" exactly
                    // are mapped. Anything else, including "fs" or a value with trailing spaces,
                    // is sent as "INVOICE".
                    if (strTipoDocPT.Equals("FS"))
                    {
                        strDocumentType = "SIMPLIFIED_INVOICE";
                    }
                    else if (strTipoDocPT.Equals("FR"))
                    {
                        strDocumentType = "INVOICE_RECEIPT";
                    }
                    else
                    {
                        strDocumentType = "INVOICE";
                    }
                    string strErrorCode = "";
                    string strDocumentIdentifier = "";

                    // The file is generated after the type is chosen but before sending; the type
                    // only affects the service call, not the XML generator.
                    doInvoice_eSPap(moDt, pdffilename, xmlfilename, false);

                    if (sendWS)
                    {
                        cSaphetyCommunication2 e = new cSaphetyCommunication2();
                        // On success, strDocumentIdentifier is filled through ref; on failure,
                        // strErrorCode carries the service's error text.
                        bool bReturn = e.processDocument(endPointAddress, username, password, xmlfilename, strDocumentType, strSellerTaxIdentifier, strSellerCountryISO, ref strDocumentIdentifier, ref strErrorCode);
                        // Throwing sends a service failure through the same catch as other errors,
                        // so the caller gets exp_ plus the error code, e.g. "exp_E100" for a code
                        // of "E100".
                        if (!bReturn)
                        { throw new Exception(strErrorCode); }
                        // A successful send returns the bare identifier; only failures and the
                        // no-rows case carry the exp_ prefix.
                        RetVal = strDocumentIdentifier;
                    }

                }
                else
                {
                    RetVal = string.Format("exp_Não existem registos!");
                }
            }
            catch (Exception ex)
            {
                RetVal = string.Format("exp_{0}", ex.Message);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return RetVal;
        }


        /// <summary>
        /// Debit-note counterpart of Processa_Invoice_Saphety2. The document type is fixed to
        /// "DEBIT_NOTE" instead of being derived from the classification column, and, as in the
        /// invoice variant, there is no signing step.
        /// </summary>
        public string Processa_DebitNote_Saphety2(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string username, string password, string sslpwd)
        {
            string RetVal = "";
            isVerba = db.ToLower().Trim().StartsWith("verba");
            string strSql = getSQLStatement();

            conn = new SqlConnection();
            conn.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
            try
            {
                conn.Open();

                DataTable moDt = new System.Data.DataTable();

                SqlCommand cmd = new SqlCommand(strSql);

                cmd.Connection = conn;
                cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                cmd.Parameters.Add("@numero", SqlDbType.VarChar, 8).Value = numero;
                cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = ano;

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                da.Fill(moDt);


                if (moDt.Rows.Count > 0)
                {
                    string strTipoDocPT = moDt.Rows[0]["TipoMovClassifica"].ToString();
                    string strSellerCountryISO = moDt.Rows[0]["AccountingSupplierParty_Country"].ToString();
                    // The seller tax identifier is built as country code plus ID from row 0, the
                    // same way as in the invoice variant.
                    string strSellerTaxIdentifier = string.Format("{0}{1}", strSellerCountryISO, moDt.Rows[0]["AccountingSupplierParty_ID"]);

                    string strDocumentType = "DEBIT_NOTE";

                    string strErrorCode = "";
                    string strDocumentIdentifier = "";

                    // The XML is written to xmlfilename here and then sent as generated, with no
                    // signing.
                    doDebitNote_eSPap(moDt, pdffilename, xmlfilename, false);

                    if (sendWS)
                    {
                        cSaphetyCommunication2 e = new cSaphetyCommunication2();
                        bool bReturn = e.processDocument(endPointAddress, username, password, xmlfilename, strDocumentType, strSellerTaxIdentifier, strSellerCountryISO, ref strDocumentIdentifier, ref strErrorCode);
                        // A false return becomes an exception, so the caller receives exp_ plus
                        // strErrorCode.
                        if (!bReturn)
                        { throw new Exception(strErrorCode); }
                        RetVal = strDocumentIdentifier;
                    }

                }
                else
                {
                    RetVal = string.Format("exp_Não existem registos!");
                }
            }
            catch (Exception ex)
            {
                RetVal = string.Format("exp_{0}", ex.Message);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return RetVal;
        }



        /// <summary>
        /// Credit-note counterpart of Processa_Invoice_Saphety2. It reads TipoMoradaNotaCredito
        /// from eInv_Config (default 3) to build the query, always sends as "CREDIT_NOTE", and does
        /// not sign.
        /// </summary>
        public string Processa_CreditNote_Saphety2(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string username, string password, string sslpwd)
        {
            string RetVal = "";
            isVerba = db.ToLower().Trim().StartsWith("verba");
            conn = new SqlConnection();
            conn.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
            try
            {
                conn.Open();

                int iTipoMoradaNotaCredito = 3;

                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();

                cmd.Connection = conn;
                // Only the first row is used, and any read failure keeps the default of 3.
                cmd.CommandText = "Select TipoMoradaNotaCredito from eInv_Config ";
                try
                {
                    var dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        iTipoMoradaNotaCredito = MainMod.drint(dr["TipoMoradaNotaCredito"]);
                    }
                    dr.Close();
                    // Closing the reader frees the connection for the adapter's command below.
                    dr.Dispose();
                }
                catch (Exception ex) { }

                string strSql = getSQLStatement(iTipoMoradaNotaCredito);

                DataTable moDt = new System.Data.DataTable();

                cmd = new SqlCommand(strSql);

                cmd.Connection = conn;
                cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                cmd.Parameters.Add("@numero", SqlDbType.VarChar, 8).Value = numero;
                cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = ano;

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                da.Fill(moDt);


                if (moDt.Rows.Count > 0)
                {

                    string strTipoDocPT = moDt.Rows[0]["TipoMovClassifica"].ToString();
                    string strSellerCountryISO = moDt.Rows[0]["AccountingSupplierParty_Country"].ToString();
                    // Country and ID come from row 0 and are joined without a separator, as in the
                    // other entry points of this family.
                    string strSellerTaxIdentifier = string.Format("{0}{1}", strSellerCountryISO, moDt.Rows[0]["AccountingSupplierParty_ID"]);

                    string strDocumentType = "CREDIT_NOTE";
                    string strErrorCode = "";
                    string strDocumentIdentifier = "";

                    this.doCreditNote_eSPap(moDt, pdffilename, xmlfilename, false);


                    if (sendWS)
                    {

                        cSaphetyCommunication2 e = new cSaphetyCommunication2();
                        // On success the identifier is returned as-is; on failure strErrorCode is
                        // rethrown and returned as exp_ plus that code.
                        bool bReturn = e.processDocument(endPointAddress, username, password, xmlfilename, strDocumentType, strSellerTaxIdentifier, strSellerCountryISO, ref strDocumentIdentifier, ref strErrorCode);
                        if (!bReturn)
                        { throw new Exception(strErrorCode); }
                        RetVal = strDocumentIdentifier;
                    }
                }
                else
                {
                    RetVal = string.Format("exp_Não existem registos!");
                }

            }
            catch (Exception ex)
            {
                RetVal = string.Format("exp_{0}", ex.Message);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
            return RetVal;
        }








        /// <summary>
        /// Builds the invoice XML, runs RemoveFileUTF8_BOM on the file, optionally signs it, and
        /// optionally posts it through cYetSpace. It returns the document identifier from the
        /// service, "" when not sending, or exp_ plus an error.
        /// </summary>
        public string Processa_Invoice_YetSpace(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string username, string password, string sslpwd, bool assinaxml)
        {
            string RetVal = "";
            isVerba = db.ToLower().Trim().StartsWith("verba");
            string strSql = getSQLStatement();

            conn = new SqlConnection();
            conn.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
            try
            {
                conn.Open();

                DataTable moDt = new System.Data.DataTable();

                SqlCommand cmd = new SqlCommand(strSql);

                cmd.Connection = conn;
                cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                cmd.Parameters.Add("@numero", SqlDbType.VarChar, 8).Value = numero;
                cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = ano;

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                da.Fill(moDt);

                if (moDt.Rows.Count > 0)
                {
                    string strErrorCode = "";
                    string strDocumentIdentifier = "";
                    string strDocumentNumber = "";

                    doInvoice_eSPap(moDt, pdffilename, xmlfilename, false);
                    // This runs on the generated file before signing and posting, so both later
                    // steps see the file as it is after this step.
                    RemoveFileUTF8_BOM(xmlfilename);

                    if (assinaxml)
                    {
                        cSign s = new cSign();
                        s.Init(server, db, uid, pwd, sslpwd);
                        // Signing comes after RemoveFileUTF8_BOM; reversing the two would change
                        // the file after it had been signed.
                        s.SignFile(xmlfilename, true);
                    }

                    if (sendWS)
                    {
                        cYetSpace e = new cYetSpace();
                        // PostDocument fills the identifier, the error code and a document number
                        // through ref; only the identifier is used in the result.
                        bool bReturn = e.PostDocument(endPointAddress, username, password, xmlfilename, ref strDocumentIdentifier, ref strErrorCode, ref strDocumentNumber);
                        // A false return is rethrown so the caller receives exp_ plus strErrorCode
                        // through the shared catch.
                        if (!bReturn)
                        { throw new Exception(strErrorCode); }
                        RetVal = strDocumentIdentifier;
                    }

                }
                else
                {
                    RetVal = string.Format("exp_Não existem registos!");
                }
            }
            catch (Exception ex)
            {
                RetVal = string.Format("exp_{0}", ex.Message);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return RetVal;
        }


        /// <summary>
        /// Debit-note counterpart of Processa_Invoice_YetSpace: rows go to doDebitNote_eSPap, and
        /// the order generate, RemoveFileUTF8_BOM, sign, post is the same. No document type is
        /// passed to PostDocument.
        /// </summary>
        public string Processa_DebitNote_YetSpace(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string username, string password, string sslpwd, bool assinaxml)
        {
            string RetVal = "";
            isVerba = db.ToLower().Trim().StartsWith("verba");
            string strSql = getSQLStatement();

            conn = new SqlConnection();
            conn.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
            try
            {
                conn.Open();

                DataTable moDt = new System.Data.DataTable();

                SqlCommand cmd = new SqlCommand(strSql);

                cmd.Connection = conn;
                cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                cmd.Parameters.Add("@numero", SqlDbType.VarChar, 8).Value = numero;
                cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = ano;

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                da.Fill(moDt);


                if (moDt.Rows.Count > 0)
                {

                    string strErrorCode = "";
                    string strDocumentIdentifier = "";
                    string strDocumentNumber = "";

                    doDebitNote_eSPap(moDt, pdffilename, xmlfilename, false);
                    // Must follow generation and precede signing, for the same reason as in the
                    // invoice variant.
                    RemoveFileUTF8_BOM(xmlfilename);

                    if (assinaxml)
                    {
                        cSign s = new cSign();
                        s.Init(server, db, uid, pwd, sslpwd);
                        s.SignFile(xmlfilename, true);
                    }

                    if (sendWS)
                    {
                        cYetSpace e = new cYetSpace();
                        bool bReturn = e.PostDocument(endPointAddress, username, password, xmlfilename, ref strDocumentIdentifier, ref strErrorCode, ref strDocumentNumber);
                        if (!bReturn)
                        { throw new Exception(strErrorCode); }
                        // Returned without a prefix, unlike the error and no-rows results.
                        RetVal = strDocumentIdentifier;
                    }
                }
                else
                {
                    RetVal = string.Format("exp_Não existem registos!");
                }
            }
            catch (Exception ex)
            {
                RetVal = string.Format("exp_{0}", ex.Message);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return RetVal;
        }



        /// <summary>
        /// Credit-note counterpart of Processa_Invoice_YetSpace. It first reads
        /// TipoMoradaNotaCredito from eInv_Config (default 3) to build the query, then follows the
        /// same order: generate, RemoveFileUTF8_BOM, sign, post.
        /// </summary>
        public string Processa_CreditNote_YetSpace(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string username, string password, string sslpwd, bool assinaxml)
        {
            string RetVal = "";
            isVerba = db.ToLower().Trim().StartsWith("verba");
            conn = new SqlConnection();
            conn.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
            try
            {
                conn.Open();

                int iTipoMoradaNotaCredito = 3;

                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();

                cmd.Connection = conn;
                // The first row of eInv_Config supplies the setting; any error reading it is
                // discarded and the default is kept.
                cmd.CommandText = "Select TipoMoradaNotaCredito from eInv_Config ";
                try
                {
                    var dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        iTipoMoradaNotaCredito = MainMod.drint(dr["TipoMoradaNotaCredito"]);
                    }
                    // The reader is closed before the main command runs on the same connection.
                    dr.Close();
                    dr.Dispose();
                }
                catch (Exception ex) { }

                string strSql = getSQLStatement(iTipoMoradaNotaCredito);

                DataTable moDt = new System.Data.DataTable();

                cmd = new SqlCommand(strSql);

                cmd.Connection = conn;
                cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                cmd.Parameters.Add("@numero", SqlDbType.VarChar, 8).Value = numero;
                cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = ano;

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                da.Fill(moDt);


                if (moDt.Rows.Count > 0)
                {

                    string strErrorCode = "";
                    string strDocumentIdentifier = "";
                    string strDocumentNumber = "";

                    this.doCreditNote_eSPap(moDt, pdffilename, xmlfilename, false);
                    // Runs between generation and signing, so the signed and posted file is the
                    // one produced by this step.
                    RemoveFileUTF8_BOM(xmlfilename);

                    if (assinaxml)
                    {
                        cSign s = new cSign();
                        s.Init(server, db, uid, pwd, sslpwd);
                        s.SignFile(xmlfilename, true);
                    }

                    if (sendWS)
                    {
                        cYetSpace e = new cYetSpace();
                        bool bReturn = e.PostDocument(endPointAddress, username, password, xmlfilename, ref strDocumentIdentifier, ref strErrorCode, ref strDocumentNumber);
                        // A failed post becomes an exception, so the result is exp_ plus
                        // strErrorCode and no identifier is returned.
                        if (!bReturn)
                        { throw new Exception(strErrorCode); }
                        RetVal = strDocumentIdentifier;
                    }
                }
                else
                {
                    RetVal = string.Format("exp_Não existem registos!");
                }

            }
            catch (Exception ex)
            {
                RetVal = string.Format("exp_{0}", ex.Message);
            }
            finally
            {
                // As in every entry point, the connection opened for this call is closed and
                // disposed here whether the call succeeded or not.
                conn.Close();
                conn.Dispose();
            }
            return RetVal;
        }
    }
}
