/*
 * Event arguments carrying one filter expression string, set through the constructor or the
 * property; the parameterless constructor leaves it null until assigned.
 */
using System;

namespace AlriDor.WebControls
{
    public class FilterCommandEventArgs : EventArgs
    {
        private string filterExpression;

        public FilterCommandEventArgs()
        {
        }

        public FilterCommandEventArgs(string filterExpression)
        {
            this.filterExpression = filterExpression;
        }

        public string FilterExpression
        {
            get { return filterExpression; }
            set { filterExpression = value; }
        }
    }
}
