/*
 * Two data contracts describe a listing of queued messages: each entry holds an id, receiver and
 * sender, and the result object wraps a list of such entries. All properties are bare field
 * accessors with no checks.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyveVel
{
   [DataContract()]
   public class ListQueuedMessageIds_MessageId
   {
      private string _messageId;
      private string _receiver;
      private string _sender;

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
   }

   [DataContract()]
   public class ListQueuedMessageIds_ResultData
   {
      /// <summary>
      /// Stays null until assigned, so readers cannot assume an empty list exists.
      /// </summary>
      private IList<ListQueuedMessageIds_MessageId> _messageIds;

      [DataMember()]
      public IList<ListQueuedMessageIds_MessageId> MessageIds
      {
        get { return _messageIds; }
        set { _messageIds = value; }
      }
   }
}
