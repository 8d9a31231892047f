/*
 * An hour count offered for "don't ask again", with its label.
 */
namespace ZentaNor.Login.Presentation.ViewModels
{
    public class TimeItem
    {
        public TimeItem(int hours)
        {
            Value = hours;
        }

        /// <summary>Hours.</summary>
        public int Value { get; }
        /// <summary>
        /// 1 gives "1 hour", 4 gives "4 hours".
        /// </summary>
        public string Name => Value == 1 ? "1 hour" : Value + " hours";
    }
}
