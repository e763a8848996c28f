/*
 * Maps an id to four strings for the normal, hover, pressed and disabled states.
 */
namespace Lanes
{
    public class ColorContent
    {
        public string id;
        public string normal;
        public string hover;
        public string pressed;
        public string disabled;
    }
} //Lanes
