using System;

namespace AlriDor.WebControls
{
    /// <summary>
    /// Arguments of a grid export: the format the grid is about to be exported to.
    /// </summary>
    public class ExportGridButtonArgs : EventArgs
    {
        public ExportGridButtonArgs(string format)
        {
            Format = format;
        }

        public string Format { get; private set; }
    }
}
