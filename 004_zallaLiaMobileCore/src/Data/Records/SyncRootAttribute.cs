/*
 * Declares an empty marker attribute with no members and no usage restrictions.
 */
using System;

namespace zallaLia.Mobile.Core.Data.Records
{
	public class SyncRootAttribute : Attribute {}
}
