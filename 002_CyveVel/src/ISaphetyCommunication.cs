using System;
using System.Runtime.InteropServices;

namespace CyveVel
{
	/// <summary>
	/// COM clients find this interface by its Guid and call it late-bound through IDispatch, by
	/// DispId or by name. Arguments are matched by position, so the Guid, the DispIds and the
	/// parameter order cannot change without breaking clients built against them. Incoming
	/// documents are read in this order: ListQueuedMessageIds first, then GetMessageData for each
	/// queued id, then ChangeQueuedToProcessed for that message. A message stays in the queue until
	/// it is marked processed. This holds even when GetMessageData returns 10, and a message left
	/// unmarked is listed again on the next call. The int results only report the outcome. Error
	/// text comes from ErrorA1 and ErrorCount, and queued ids come from MessagesIdsCount and
	/// MessagesIdsDescriptionA2. The doc comments say these hold the last call's results, so read
	/// them before the next call. MessagesIdsDescriptionA2 is marshalled as a SAFEARRAY of BSTR,
	/// which lets the two-dimensional array reach a COM client as a string array.
	/// </summary>
	[Guid("62910B27-9505-4EA9-92EC-6BB3C777BAA6")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface ISaphetyCommunication
	{
		/// <summary>
		/// Function for Process document with Saphety´s Web Services 
		///
		/// Returns:
		/// 
		///    0 if success;
		///  221 if document not possible process for Access problems
		///  232 if document not possible process for Other reason (fill with details in string * internalErrorMessage)
		///   -1 if application unable to understand parameters in correct data type;
		/// </summary>
		/// <param name="address">Address of Webservice. Obtain correct credential with Saphety support</param>
		/// <param name="ID">Authentication Token. Obtain correct credential with Saphety support</param>
		/// <param name="Password">Authentication Token. Obtain correct credential with Saphety support</param>
		/// <param name="Receiver">Authentication Token. Obtain correct credential with Saphety support</param>
		/// <param name="FilenameXML">Name of UBL-PT file to be processed</param>
		/// <returns></returns>
		[DispId(1)]
		int ReceiveMessage(string address, string ID, string Password, string Receiver, string FilenameXML);

		/// <summary>
		/// Function for retrieve array of documents id (Saphety´s ids) processed with success.
		/// These Saphety´s Ids after this step need to be retrieve for get the full UBL-PT document to be able to be inserted into local database.
		/// 
		/// Returns:
		/// 
		///   >0 with number of documents retrieved
		///    0 if no documents available to retrieve
		///  100 if internal error. Details in Array1
		///   -1 if application unable to understand parameters in correct data type;
		/// </summary>
		/// <param name="address">Address of Webservice. Obtain correct credential with Saphety support</param>
		/// <param name="ID">Authentication Token. Obtain correct credential with Saphety support</param>
		/// <param name="Password">Authentication Token. Obtain correct credential with Saphety support</param>
		/// <returns></returns>
		[DispId(2)]
		int ListQueuedMessageIds(string address, string ID, string Password);

		/// <summary>
		/// Function for retrieve full UBL-PT for each DocumentId and MessageId retrieved from ListQueuedMessageIds.
		///  
		/// Returns:
		/// 
		///    0 if success
		///    1 if sucess but no data to process (usually when EnvelopedTypeCode is not one of following 'Document', 'Message', 'StatusInfo')
		///   10 if fail to retrieve document details, but Message was retreived correctly and still needing change status (using ChangeQueuedToProcessed)
		///  100 if internal error. Details in Array1
		///   -1 if application unable to understand parameters in correct data type;
		/// </summary>
		/// <param name="address">Address of Webservice. Obtain correct credential with Saphety support</param>
		/// <param name="ID">Authentication Token. Obtain correct credential with Saphety support</param>
		/// <param name="Password">Authentication Token. Obtain correct credential with Saphety support</param>
		/// <param name="MessageId">Internal Saphety ID for that message recived</param>
		/// <param name="Sender">Saphety Id of the sender</param>
		/// <param name="docID">Internal Saphety ID for document retrived in that message</param>
		/// <param name="docData">Documet retrieved, like UBL-PT</param>
		/// <param name="msgCode">Return Code for Process document in Saphety´s system (Fiscal Authorities error code)</param>
		/// <param name="msgDescription">Return description for Process document in Saphety´s system (Fiscal Authorities Returning reason)</param>
		/// <returns></returns>
		[DispId(3)]
		int GetMessageData(string address, string ID, string Password, string MessageID, string Sender, ref string docID, ref string docData, ref string msgCode, ref string msgDescription);

		/// <summary>
		/// Function to modify status of retrieved message to "PROCESSED" and be removed from list for new calls to ListQueuedMessageIds.
		/// 
		/// Returns:
		/// 
		///    0 if success
		///  221 if document not possible to change status for Access problems
		///  232 if document not possible change status for other reason (fill with details in AXX array)
		///   -1 if application unable to understand parameters in correct data type;
		/// </summary>
		/// <param name="address">Address of Webservice. Obtain correct credential with Saphety support</param>
		/// <param name="ID">Authentication Token. Obtain correct credential with Saphety support</param>
		/// <param name="Password">Authentication Token. Obtain correct credential with Saphety support</param>
		/// <param name="MessageId">Internal Saphety ID for that message recived</param>
		/// <param name="Sender">Saphety Id of the sender</param>
		/// <returns></returns>
		[DispId(4)]
		int ChangeQueuedToProcessed(string address, string ID, string Password, string MessageID, string Sender);

		/// <summary>
		/// Returns last results of all functions in this Interface.
		/// </summary>
		/// <returns></returns>
		[DispId(5)]
		string[] ErrorA1();

		/// <summary>
		/// Returns results of several functions in this Interface, when can be multiple returns. Usefull in GetMessageData function.
		/// </summary>
		/// <returns></returns>
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)]
		string[,] MessagesIdsDescriptionA2();

		/// <summary>
		/// Returns number of errors from last call to any function in this Interface (normally 0 or 1)
		/// </summary>
		/// <returns></returns>
		[DispId(7)]
		int ErrorCount();

		/// <summary>
		/// Returns results of several functions in this Interface, when can be multiple returns. Usefull in ListQueuedMessageIds function.
		/// </summary>
		/// <returns></returns>
		[DispId(8)]
		int MessagesIdsCount();

		/// <summary>
		/// Usefull for list state of documents like Pending, Processed, Validated, Out of validity
		/// </summary>
		/// <returns></returns>
		[DispId(9)]
		string ListaDocumentStatus();

	}
}
