/*
 * A small holder that carries only a plan id and has no other state.
 */
namespace zallaLia.Mobile.Core.Data.Plans
{
    public class PlanIDs
    {
        public int PlanID { get; set; }
    }
}
