namespace Draroro.Sage200.Customisations.POP
{
    /// <summary>
    /// POP Order customisation class
    /// </summary>
    public class OrderReturn
    {
        public OrderReturn(Sage.Common.Amendability.AmendableForm Form)
        {

        }
    }
}
