/*
 * Declares the written-object callback type and a writer that writes its complex objects and
 * raises ObjectWritten with a written object.
 */
namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public delegate void ComplexObjectWrittenEvent(object complexObject);

    public interface IComplexObjectWriter
    {
        event ComplexObjectWrittenEvent ObjectWritten;

        void WriteComplexObjects();
    }
}
