using System;

namespace zallaLia.Mobile.Core.Data
{
	/// <summary>
	/// Apply this attribute to a property to mark it as a foreign key in a SQLite database.
	/// </summary>
	/// <remarks>
	/// The <see cref="Type"/> property holds the model type that the key refers to.
	/// </remarks>
	public class SyncForeignKeyAttribute : System.Attribute 
	{
		/// <summary>
		/// The model type that the marked property refers to; fixed at construction.
		/// </summary>
		public Type Type { get; private set; }
		public String Name { get; set; }

		public SyncForeignKeyAttribute(Type type)
		{
			Type = type;
		}
	}
}
