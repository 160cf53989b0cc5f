/*
 * Serializable record of one message's id, receiver, sender and error text; each property only
 * reads or writes its backing field with no validation, so null or empty values pass straight
 * through.
 */
using System.Runtime.Serialization;

namespace CyveVel
{
   [DataContract()]
   public class ChangeQueuedToError
   {
      private string _messageId;
      private string _receiver;
      private string _sender;
      private string _errorInformation;

      [DataMember()]
      public string MessageId
      {
        get { return _messageId; }
        set { _messageId = value; }
      }

      [DataMember()]
      public string Receiver
      {
        get { return _receiver; }
        set { _receiver = value; }
      }

      [DataMember()]
      public string Sender
      {
        get { return _sender; }
        set { _sender = value; }
      }

      /// <summary>
      /// Free-form error text; nothing here limits its length or format.
      /// </summary>
      [DataMember()]
      public string ErrorInformation
      {
        get { return _errorInformation; }
        set { _errorInformation = value; }
      }
   }
}
