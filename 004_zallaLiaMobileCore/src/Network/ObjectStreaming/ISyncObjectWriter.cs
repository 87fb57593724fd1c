/*
 * Writes sync objects within a session opened by BeginSession and ended by EndSession or
 * CancelSession, raising WroteObject as objects are written. One BeginSession overload takes an
 * existing IDomeSqliteConnection, and SyncRoot holds an IRecord.
 */
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Core.Network.ObjectStreaming;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public delegate void WriterObjectEvent(object sender, WriterObjectEventArgs args);

    public interface ISyncObjectWriter
    {
        void BeginSession();
        void BeginSession(IDomeSqliteConnection connection);
        void EndSession();
        void CancelSession();
        void WriteSyncObject(SyncObject syncObject);

        IRecord SyncRoot { get; set; }
        
        event WriterObjectEvent WroteObject;
        void CheckBuffer();
    }
}
