/*
 * A composite input that wraps a RadTextBox in a one-row table, with a star cell beside it. It
 * adds a required-field validator, plus a regex validator for the Integer or Email types. Whether
 * the field is required comes from PovinnePole or, failing that, from CVUchFormNastaveni for the
 * PovinnePoleParametrem value. Text lives in ViewState and is copied from the inner box on its
 * TextChanged event. The inner box's own properties are copied from this control's only when
 * CreateChildControls runs.
 */
using System;
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web;			
using System.Drawing;
using AlriDor.Uchazeci;
using Telerik.Web.UI;

namespace AlriDor.WebControls
{
    /// <summary>
    /// ValidationProperty lets validators outside the control point at it and check its Text.
    /// </summary>
    [ToolboxData("<{0}:TextBoxCVUch runat=server></{0}:TextBoxCVUch>")]
    [ValidationProperty("Text")]
    public class TextBoxCVUch : CompositeControl, INotifyPropertyChanged
    {
        private bool _PovinnePole = false;
        private string _PopisPole = string.Empty;
        private string _ValidationGroup;
        private ResizeMode _Resize = ResizeMode.None;
        private PovinneUdaje _PovinnePoleParametrem = PovinneUdaje.None;
        public bool PovinnePole
        {
            get
            {
                return _PovinnePole;
            }
            set
            {
                _PovinnePole = value;
            }
        }

        public PovinneUdaje PovinnePoleParametrem
        {
            get
            {
                return _PovinnePoleParametrem;
            }
            set
            {
                _PovinnePoleParametrem = value;
            }
        }

        public string PopisPole
        {
            get
            {
                return _PopisPole;
            }
            set
            {
                _PopisPole = value;
            }
        }


        [Category("Behavior")]
        public string ValidationGroup
        {
            get { return _ValidationGroup; }
            set { _ValidationGroup = value; }
        } 



        [Category("Behavior")]
        public InputMode TextMode
        {
            get { return _TextMode; }
            set { _TextMode = value; }
        }
        public ResizeMode Resize
        {
            get { return _Resize; }
            set { _Resize = value; }
        }
        [Category("Appearance"), Bindable(true, BindingDirection.TwoWay)]
        public string Text
        {
            get
            {
                // The ViewState key includes the ID, so an ID of name gives the key name_Text; a
                // value that was never set reads back as null.
                object s = ViewState[this.ID + "_Text"];
                return (s == null) ? null : s.ToString();
            }
            set
            {
                ViewState[this.ID + "_Text"] = value;
                if (textBox != null)
                {
                    textBox.Text = value;
                }
            }
        }

        private int _MaxLength = 0;
        public int MaxLength
        {
            get
            {
                return _MaxLength;
            }
            set
            {
                _MaxLength = value;
            }
        }

        private DataType _Type = DataType.Text;
        public DataType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The inner controls are created once per instance together with the fields, so
        /// CreateChildControls and OnPreRender work on the same objects.
        /// </summary>
        private RadTextBox textBox = new RadTextBox();
        private string _id = string.Empty;
        private InputMode _TextMode = InputMode.SingleLine;
        private RequiredFieldValidator _requiredValidator = new RequiredFieldValidator();
        private Label _star = new Label();

        private void _SetPovinnePole()
        {
        }

        protected override void CreateChildControls()
        {
            Table t = new Table();
            t.CellPadding = 0;
            t.CellSpacing = 0;
            t.Width = Width;

            TableRow r = new TableRow();

            // The inner box takes the same ID as this control; the validators below find it by
            // that ID inside this control's naming container.
            textBox.ID = this.ID;
            textBox.MaxLength = MaxLength;
            textBox.Width = Unit.Percentage(100);
            textBox.BorderStyle = BorderStyle.Solid;
            textBox.BorderWidth = Unit.Pixel(1);
            textBox.BorderColor = Color.LightGray;

            textBox.TextMode = TextMode;
            textBox.Resize = Resize;

            textBox.CssClass = this.CssClass;

            TableCell cTextBox = new TableCell();
            cTextBox.Controls.Add(textBox);
            r.Controls.Add(cTextBox);

            bool jePovinnePole = PovinnePole;
            // The settings lookup runs only when a parameter above None is given and PovinnePole
            // is false; its answer then decides whether the field is required.
            if (PovinnePoleParametrem > PovinneUdaje.None && !jePovinnePole)
            {
                CVUchFormNastaveni kfn = new CVUchFormNastaveni();
                jePovinnePole = kfn.JePovinnyUdaj(PovinnePoleParametrem);
            }

            // zde to neni dulezite ID ale pri renderu muze toto nastat - Potom hned po renderu na povinne pole vyhodí chybu pri odesílání formu : Id of the Control should not be null.
            _star.ID = this.ID + "_star";
            // The star is always rendered but stays transparent for optional fields, so required
            // and optional fields keep the same width.
            _star.Text = "&nbsp;*";
            _star.ForeColor = Color.Transparent;
            _star.Font.Size = FontUnit.Large;
            _star.Height = Unit.Pixel(17);
            TableCell cStar = new TableCell();
            cStar.Width = 10;
            cStar.Controls.Add(_star);
            r.Controls.Add(cStar);

            // The validator is always added and starts disabled; only the required branch below
            // enables it. Display None keeps its message out of the field itself, so the message
            // shows only where the group's messages are collected, such as a ValidationSummary.
            _requiredValidator.ID = this.ID + "_validator";
            _requiredValidator.Enabled = false;
            _requiredValidator.ControlToValidate = textBox.ID;
            _requiredValidator.Display = ValidatorDisplay.None;
            _requiredValidator.ValidationGroup = this.ValidationGroup;
            _requiredValidator.ErrorMessage = "Není zadaná povinná hodnota pole: <b>" + PopisPole + "</b>";
            _requiredValidator.ForeColor = Color.Red;
            this.Controls.Add(_requiredValidator);

            if (jePovinnePole)
            {
                textBox.CssClass += " povinne-pole";
                _star.ForeColor = Color.Red;
                _requiredValidator.Enabled = true;
            }

            if (Type == DataType.Integer)
            {
                RegularExpressionValidator numVal = new RegularExpressionValidator();
                numVal.ControlToValidate = textBox.ID;
                numVal.Display = ValidatorDisplay.None;
                numVal.ValidationGroup = this.ValidationGroup;
                // The whole input must match, so 0 and 70 pass while 007 and -5 fail; an empty box
                // is not checked by this validator.
                numVal.ValidationExpression = "0|[1-9][0-9]*";
                numVal.ErrorMessage = "Není zadaná číselná hodnota pole: <b>" + PopisPole + "</b>";
                numVal.ForeColor = Color.Red;
                this.Controls.Add(numVal);
            }
            else if (Type == DataType.Email)
            {
                RegularExpressionValidator numVal = new RegularExpressionValidator();
                numVal.ControlToValidate = textBox.ID;
                numVal.Display = ValidatorDisplay.None;
                numVal.ValidationGroup = this.ValidationGroup;
                // The input needs word characters, an at sign and a domain with at least one
                // dot-separated suffix; the characters -, + and . may join word parts.
                numVal.ValidationExpression = @"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
                numVal.ErrorMessage = "Není zadaná platná e-mailová adresa pole: <b>" + PopisPole + "</b>";
                numVal.ForeColor = Color.Red;
                this.Controls.Add(numVal);
            }
            t.Controls.Add(r);
            this.Controls.Add(t);
            // Copying the posted text into Text keeps ViewState in step with what the user typed.
            textBox.TextChanged += new EventHandler(textBox_TextChanged);

        }

        /// <summary>
        /// Width is cleared before the base writes its attributes, and is then written as a plain
        /// CSS width style on the outer element.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer) 
        { 
            Unit w = Width; 
            Width = new Unit(); // i.e. empty 
            base.AddAttributesToRender(writer); 

            if (!w.IsEmpty) 
             writer.AddStyleAttribute(HtmlTextWriterStyle.Width, w.ToString()); 
        } 

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Repeats the required styling when PovinnePole was set after the children were built;
            // the PovinnePoleParametrem lookup is not repeated here.
            if (PovinnePole)
            {
                textBox.CssClass += " povinne-pole";
                _star.ForeColor = Color.Red;
                _requiredValidator.Enabled = true;
            }
        }
        private void textBox_TextChanged(object sender, EventArgs e)
        {
            RadTextBox tb = (RadTextBox)sender;
            Text = tb.Text;
        }

    }
}
