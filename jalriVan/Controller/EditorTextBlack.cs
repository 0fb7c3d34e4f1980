/*
 * An Editor subclass whose empty constructor adds no behaviour.
 */
using Xamarin.Forms;


namespace jalriVan.Controller
{
    class EditorTextBlack : Editor
    {
        public EditorTextBlack()
        {
        }
    }
}
