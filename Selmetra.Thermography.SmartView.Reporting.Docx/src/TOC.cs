/*
 * Holds one table-of-contents entry: Id is compared with the bookmark id taken from PAGEREF field
 * codes, and Page is the text inserted as that entry's page number.
 */
namespace Selmetra.Thermography.SmartView.Reporting.Docx

{
    public class TOC
    {
        string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        string id;
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        string page;
        public string Page
        {
            get { return page; }
            set { page = value; }
        }

        public TOC(string name, string id)
        {
            this.name = name;
            this.id = id;
            this.page = null;
        }
    }
}
