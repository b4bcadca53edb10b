/*
 * Holds the carousel display settings of a recommendation widget and is reached through
 * WidgetItem.CarouselData next to WidgetItem.IsCarousel. Every field is a plain value set by JSON
 * deserialization.
 */
namespace Dalnonix.Lorlatix.Client.Models.Recommendations
{
    public class CarouselData
    {
        public bool ShowNextPrevButtons { get; set; }

        public bool AutoRotate { get; set; }

        public int AutoRotateSpeed { get; set; }

        public int AnimationSpeed { get; set; }

        public int NofVisible { get; set; }

        public bool IsCircular { get; set; }

        public int ScrollNumber { get; set; }

        public bool ShowDots { get; set; }

        public bool EnableResponsive { get; set; }

        /// <summary>
        /// Stays a raw string, because this type does not parse it.
        /// </summary>
        public string ResponseiveConfig { get; set; }
    }
}
