/*
 * Maps bid values and attachments to display text, and to the classification and numeric bounds
 * that other code reads through extension methods. IsSolo and IsOpen test membership in two fixed
 * arrays, so Open and PureOpen count as both solo and open. Numeric bids get their own number as
 * the minimum and 13 as the maximum. Solo and open bids get 0 as the minimum and 1 or 0 as the
 * maximum.
 */
using System.Linq;

namespace CallAceWhist.Enums.Bids {
    static class AttachmentExtensions {
        public static string GetName(this Attachment attachment) {
            switch (attachment) {
                case Attachment.GoodOnes:
                    return "Good Ones";
                case Attachment.Halves:
                    return "Halves";
                case Attachment.None:
                    return ""; // Plain
                case Attachment.Tournee:
                    return "Tournee";
            }
            // Any value outside the four listed cases also falls back to an empty name.
            return "";
        }
    }

    static class BidExtensions {
        /// <summary>
        /// The open games are listed here too, so IsSolo is true for Open and PureOpen as well as
        /// for both solo games.
        /// </summary>
        private static BidValue[] soloGames = {
            BidValue.Solo, BidValue.PureSolo, BidValue.Open, BidValue.PureOpen
        };
        private static BidValue[] openGames = {
            BidValue.Open, BidValue.PureOpen
        };

        public static bool IsSolo(this BidValue bid) =>
            soloGames.Contains(bid);

        public static bool IsOpen(this BidValue bid) =>
            openGames.Contains(bid);

        public static string GetSimpleName(this BidValue bid) {
            switch (bid) {
                case BidValue.Seven:
                    return "7";
                case BidValue.Eight:
                    return "8";
                case BidValue.Nine:
                    return "9";
                case BidValue.Ten:
                    return "10";
                case BidValue.Eleven:
                    return "11";
                case BidValue.Twelve:
                    return "12";
                case BidValue.Thirteen:
                    return "13";
                case BidValue.Open:
                    return "Open";
                case BidValue.PureOpen:
                    return "Pure Open";
                case BidValue.PureSolo:
                    return "Pure Solo";
                case BidValue.Solo:
                    return "Solo";
            }
            // BidValue.None has no case and so gets an empty name.
            return "";
        }

        public static int GetMinAcceptable(this BidValue bid) {
            switch (bid) {
                case BidValue.Seven:
                    return 7;
                case BidValue.Eight:
                    return 8;
                case BidValue.Nine:
                    return 9;
                case BidValue.Ten:
                    return 10;
                case BidValue.Eleven:
                    return 11;
                case BidValue.Twelve:
                    return 12;
                case BidValue.Thirteen:
                    return 13;
            }
            // Solo, PureSolo, Open, PureOpen and None all fall through to 0. For example, Solo
            // gives a range of 0 to 1 when paired with GetMaxAcceptable.
            return 0;
        }

        public static int GetMaxAcceptable(this BidValue bid) {
            switch(bid) {
                case BidValue.Solo:
                    return 1;
                case BidValue.PureSolo:
                    return 0;
                case BidValue.Open:
                    return 1;
                case BidValue.PureOpen:
                    return 0;

            }
            // Every numeric bid and None reach 13. For example, Nine spans 9 to 13.
            return 13;
        }
    }



    /// <summary>
    /// The numeric values come first, so Seven's underlying integer is 0, not 7. GetMinAcceptable
    /// supplies the real number.
    /// </summary>
    public enum BidValue {
        Seven, Eight, Nine, Ten, Eleven, Twelve, Thirteen, Solo, PureSolo, Open, PureOpen, None
    }

    public enum Attachment {
        GoodOnes, Halves, Tournee, None
    }

}
