/*
 * Holds one store product as an immutable record: its id, display texts, a price already formatted
 * as text, and a purchase state. Every property is get-only, so all values are fixed by the
 * constructor.
 */
namespace Common.InAppProducts
{
    public class InAppProduct
    {
        #region Constructors

        public InAppProduct(string id, string title, string description, string price, InAppProductState state)
        {
            Id = id;
            Title = title;
            Description = description;
            Price = price;
            State = state;
        }

        #endregion


        #region Public properties (Accessors)

        public string Id { get; }
        public string Title { get; }
        public string Description { get; }
        /// <summary>
        /// Price is kept as display text rather than a number, so it can be shown as given but not
        /// used in arithmetic or sorting.
        /// </summary>
        public string Price { get; }
        public InAppProductState State { get; }

        #endregion


        #region Public enums

        public enum InAppProductState
        {
            Available,
            Purchased,
            Canceled,
            Purchasing,
            Failed,
            Restored,
            Deferred,
            PaymentPending,
            Unknown
        }

        #endregion
    }
}
