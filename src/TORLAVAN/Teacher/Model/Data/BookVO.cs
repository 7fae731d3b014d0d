/*
 * Immutable pair of a book name and URL, set once through the constructor.
 */
namespace TORLAVAN.Teacher.Model.Data
{
    public class BookVO
    {
        public string name { get; private set; }
        public string url { get; private set; }

        public BookVO(string name, string url)
        {
            this.name = name;
            this.url = url;
        }
    }
}
