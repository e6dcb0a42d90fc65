/*
 * Abstract user control base that keeps its state in view state under keys prefixed with the
 * runtime type's full name. DataNavazana raises DataNavazanaChange only when its value actually
 * changes, and the overridable NavazatNaData sets it, so calling that method can fire the event.
 * Derived classes must supply UpdateHodnoceni and may override MainGrid.
 */
using System;
using System.Web.UI;
using AlriDor.WebControls;

namespace ObveRia.Controls
{
    public abstract class AgendaHodnoceni: UserControl
    {
        public bool DataNavazana
        {
            // A missing entry reads as false.
            get { return ViewState[GetType().FullName + "DataNavazana"] != null && Convert.ToBoolean(ViewState[GetType().FullName + "DataNavazana"]); }
            set
            {
                // Assigning the current value again does nothing. Otherwise the old value is
                // captured before the store, so the event receives both, e.g. false then true.
                if (DataNavazana != value)
                {
                    bool oldValue = DataNavazana;
                    ViewState[GetType().FullName + "DataNavazana"] = value;
                    OnDataNavazanaChange(this, new DataNavazanaEventArgs(oldValue, value));
                }
            }
        }

        public event DataNavazanaChangeHandler DataNavazanaChange;

        public class DataNavazanaEventArgs : EventArgs
        {
            public bool OldValue { get; internal set; }
            public bool NewValue { get; internal set; }

            public DataNavazanaEventArgs(bool oldValue, bool newValue)
                : base()
            {
                OldValue = oldValue;
                NewValue = newValue;
            }
        }

        public delegate void DataNavazanaChangeHandler(object sender, DataNavazanaEventArgs e);

        protected virtual void OnDataNavazanaChange(object sender, DataNavazanaEventArgs e)
        {
            // Raises the event only when handlers are attached, and always passes this control as
            // the sender.
            if (DataNavazanaChange != null)
            {
                DataNavazanaChange(this, e);
            }
        }

        public virtual void NavazatNaData(bool navazat)
        {
            DataNavazana = navazat;
        }

        public int Id_hla
        {
            get
            {
                // Id_hla reads as 0 until a value has been stored.
                return ViewState[GetType().FullName + "Id_hla"] == null
                           ? 0
                           : Convert.ToInt32(ViewState[GetType().FullName + "Id_hla"]);
            }
            set { ViewState[GetType().FullName + "Id_hla"] = value; }
        }

        public short StatutEditora
        {
            get
            {
                // StatutEditora likewise reads as 0 until set, and the stored value is converted
                // with Convert.ToInt16.
                return ViewState[GetType().FullName + "StatutEditora"] == null
                           ? (short)0
                           : Convert.ToInt16(ViewState[GetType().FullName + "StatutEditora"]);
            }
            set { ViewState[GetType().FullName + "StatutEditora"] = value; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Hlavni tabulka agendy")]
        [System.ComponentModel.NotifyParentProperty(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        public virtual TRadGrid MainGrid { get; }

        public abstract bool UpdateHodnoceni(bool performDatabind);

    }
}
