/*
 * Fills a docx template on every load and sends the result as an attachment. Three item records
 * become a DataTable for the template table t1, and a key/value dictionary fills the merge fields.
 * Both steps change the same Word instance, which is then saved as pdf. No postback check is made,
 * so each request builds and sends the document again.
 */
using AlriDor;
using AlriDor.Dokument;
using AlriDor.WebControls;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace ObveRia.Development
{
    public class MelvoTec2 : TPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            item i = new item()
            {
                Od = "1989",
                Do = "2000",
                Profese = "Lukostřelec",
                Propis = "Takové to domácí střílení"
            };
            item x = new item()
            {
                Od = "2000",
                Do = "2005",
                Profese = "Vodník",
                Propis = "Hlemýžďování sumýšů"
            };
            item y = new item()
            {
                Od = "2006",
                Do = "2023",
                Profese = "Asistent",
                Propis = "Kávičky, svačinky, services..."
            };

            //data pro tabulku
            var td = new List<item> { i, x, y }.ToDataTable();

            //data pro vmenenne_pole
            var data = new Dictionary<string, string>()
            {
                {"jmeno","Jana" },
                {"prijmeni","Vzorová" },
                {"adresa","Lipová 5" },
                {"mesto","Düsseldorf" },
                {"telefon","+420 555 000 111" },
                {"email","jana.vzorova@mail.example" },
                {"web","www.jana-vzorova.example" }
            };

            //načti šablonu
            var fd = ObveRia.Resources.VellaNex.GetFile("zivotopis.docx");

            //připrav šablonu
            Word w = new Word(fd, "docx");

            //naplň šablonu
            w.NaplnTabulkuDaty("t1", td);
            // Runs after the table fill, so when SaveTo is called both the table and the merge
            // fields are in place.
            w.NahradSlucovaciPole(data);

            // The bytes are saved in pdf format, but the attachment name keeps the .docx
            // extension.
            Attachment.Send("tabulka.docx", w.SaveTo("pdf"));
        }

        /// <summary>
        /// Row type passed to ToDataTable to build the data for table t1; it has four string
        /// properties.
        /// </summary>
        public class item
        {
            public string Od { get; set; }
            public string Do { get; set; }
            public string Profese { get; set; }
            public string Propis { get; set; }
        }

    }
}
