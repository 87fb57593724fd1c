/*
 * Runs each configured database writer in turn and passes every object it reports as written on to
 * this class's own ObjectWritten subscribers.
 */
using MoreLinq;
using Newtonsoft.Json;
using union = System.ValueTuple<string, int>;
using System;
namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
	public class ComplexObjectWriter : IComplexObjectWriter
	{
		readonly IComplexObjectConfiguration _configuration;

		public ComplexObjectWriter(IComplexObjectConfiguration configuration)
		{
			_configuration = configuration;
		}

		public void WriteComplexObjects()
		{
		    foreach (IComplexObjectDBWriter config in _configuration.Configurations)
		    {
		        // The handler is attached only while this writer runs, so events it raises outside
		        // this call are not forwarded.
		        config.ObjectWritten += ObjectWrittenInvoke;
		        config.WriteToDatabase(null);
		        config.ObjectWritten -= ObjectWrittenInvoke;
		    }
		}

		public event ComplexObjectWrittenEvent ObjectWritten;
		private void ObjectWrittenInvoke(object complexobject)
		{
			// With no subscribers the event is null, so written objects are dropped.
			if (this.ObjectWritten != null)
				this.ObjectWritten(complexobject);
		}
	}
}
