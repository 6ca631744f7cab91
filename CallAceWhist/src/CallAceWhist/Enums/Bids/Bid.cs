namespace CallAceWhist.Enums.Bids
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Defines bid.
    /// </summary>
    public struct Bid
    {
        /// <summary>
        /// Gets the BidValue.
        /// </summary>
        /// <value>The BidValue.</value>
        public readonly BidValue bidValue;

        /// <summary>
        /// Gets the Attachment.
        /// </summary>
        /// <value>The Attachment.</value>
        public readonly Attachment attachment;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                // Trim drops the joining space when either part's name is empty.
                return (bidValue.GetSimpleName() + " " + attachment.GetName()).Trim();
            }
        }

        /// <summary>
        /// Gets the value, that is required for tournament.
        /// </summary>
        /// <value>The value.</value>
        public int Value
        {
            get
            {
                // Calculate value of bid
                var return_value = 0;
                // Trick bids double per extra trick, from Seven = 1 up to Thirteen = 64. The
                // specials use the same scale, from Solo = 8 to PureOpen = 64. A value with no
                // case here stays 0.
                switch (bidValue)
                {
                    case BidValue.Seven:
                        return_value = 1;
                        break;
                    case BidValue.Eight:
                        return_value = 2;
                        break;
                    case BidValue.Nine:
                        return_value = 4;
                        break;
                    case BidValue.Ten:
                        return_value = 8;
                        break;
                    case BidValue.Eleven:
                        return_value = 16;
                        break;
                    case BidValue.Twelve:
                        return_value = 32;
                        break;
                    case BidValue.Thirteen:
                        return_value = 64;
                        break;
                    case BidValue.Solo:
                        return_value = 8;
                        break;
                    case BidValue.PureSolo:
                        return_value = 16;
                        break;
                    case BidValue.Open:
                        return_value = 32;
                        break;
                    case BidValue.PureOpen:
                        return_value = 64;
                        break;
                }

                // Double the value when a non-solo bid has an attachment.
                var multiply = !bidValue.IsSolo() && attachment != Attachment.None ? 2 : 1;
                // E.g. Nine with Tournee gives 4 * 2 = 8, the same as a plain Ten.
                return_value *= multiply;

                return return_value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CallAceWhist.Enums.Bids.Bid"/> struct.
        /// </summary>
        /// <param name="bidValue">Bid value.</param>
        /// <param name="attachment">Attachment.</param>
        public Bid(BidValue bidValue, Attachment attachment)
        {
            this.bidValue = bidValue;
            this.attachment = attachment;
        }

        /// <summary>
        /// Gets all bids in order.
        /// </summary>
        /// <returns>The bids.</returns>
        public static IEnumerable<Bid> GetBids()
        {
            // The order of this array sets the order of attachments within each trick count, and
            // so the order of the whole list.
            var attachments = new[] { Attachment.None, Attachment.Tournee, Attachment.GoodOnes, Attachment.Halves };
            var bids = new[] { BidValue.Seven, BidValue.Eight, BidValue.Nine, BidValue.Ten, BidValue.Eleven, BidValue.Twelve, BidValue.Thirteen };
            foreach (var bid in bids)
            {
                foreach (var attachment in attachments)
                {
                    // Every trick count yields its plain bid first and then its attached bids, so
                    // Seven with Halves still comes before Eight.
                    yield return new Bid(bid, attachment);

                    // Add specials
                    if (attachment == Attachment.None)
                    {
                        // Each special is yielded right after the plain bid of its trick count and
                        // before that count's attached bids, e.g. Nine, Solo, Nine Tournee. Moving
                        // this changes where the specials rank in the list.
                        if (bid == BidValue.Nine)
                            yield return new Bid(BidValue.Solo, Attachment.None);

                        if (bid == BidValue.Ten)
                            yield return new Bid(BidValue.PureSolo, Attachment.None);

                        if (bid == BidValue.Eleven)
                            yield return new Bid(BidValue.Open, Attachment.None);

                        if (bid == BidValue.Twelve)
                            yield return new Bid(BidValue.PureOpen, Attachment.None);
                    }
                }
            }
        }

        /// <summary>Operator ==.</summary>
        /// <param name="a">The Bid a to process.</param>
        /// <param name="b">The Bid b to process.</param>
        /// <returns>true if the parameters are considered equivalent.</returns>
        public static bool operator ==(Bid a, Bid b)
        {
            // Both fields must match, so a special built with an attachment differs from the one
            // GetBids yields with Attachment.None.
            return a.attachment == b.attachment &&
                a.bidValue == b.bidValue;
        }

        /// <summary>Operator !=.</summary>
        /// <param name="a">The Bid a to process.</param>
        /// <param name="b">The Bid b to process.</param>
        /// <returns>true if the parameters are not considered equivalent.</returns>
        public static bool operator !=(Bid a, Bid b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current
        /// <see cref="T:CallAceWhist.Enums.Bids.Bid"/>.
        /// </summary>
        /// <returns>A <see cref="T:System.String"/> that represents the current
        /// <see cref="T:CallAceWhist.Enums.Bids.Bid"/>.</returns>
        public override string ToString()
        {
            // Uses the raw enum names, so the output can differ from Name.
            return string.Format("{0} - {1}", bidValue, attachment);
        }
    }
}
