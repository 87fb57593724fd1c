namespace zallaLia.Mobile.Core.Data
{
    using System.Collections.Generic;

    /// <summary>
    /// Two records are equal when their IDs match, so unsaved records with ID 0 all count as equal.
    /// </summary>
    public class RecordComparer<TModel>:IEqualityComparer<TModel> where TModel:IRecord
    {
        public bool Equals(TModel x, TModel y)
        {
            // if the objects have the same ID return true (they are equal)
            if (x.ID == y.ID) 
                return true; 
            
            return false;
        }

        public int GetHashCode(TModel obj)
        {
            return obj.ID.GetHashCode();
        }
    }
}
