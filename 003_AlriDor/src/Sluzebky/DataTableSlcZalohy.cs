/*
 * Defines an empty, serializable DataTable whose columns match the advance rows that
 * SlcZalohy.Select fills. The number columns poz_osc, schv_osc and vypl_osc and the codes druh and
 * vypl_jak each have a *_display string column beside them, and those display columns get no
 * caption. The three DateTime columns poz_dne, schv_dne and vypl_dne, plus zauct_dne, all share
 * the caption "dne", so in a grid they are told apart only by where they sit.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;

namespace AlriDor.Sluzebky
{
    [Serializable]
	[DesignerCategory("Code")]
	public class DataTableSlcZalohy : DataTable
	{
		public DataTableSlcZalohy()
		{
			this.Columns.Add("id", typeof(int)).Caption="id";
			this.Columns.Add("ev_cislo", typeof(int)).Caption="ev_cislo";
			this.Columns.Add("druh", typeof(string)).Caption="Účel";
			this.Columns.Add("druh_display", typeof(string));
			this.Columns.Add("castka", typeof(decimal)).Caption="Částka";
			this.Columns.Add("mena", typeof(string)).Caption="Měna";
			this.Columns.Add("poz_dne", typeof(DateTime)).Caption = "dne";
			this.Columns.Add("poz_osc", typeof(decimal)).Caption = "Požádal";
			this.Columns.Add("poz_osc_display", typeof(string));
			this.Columns.Add("schv_dne", typeof(DateTime)).Caption = "dne";
			this.Columns.Add("schv_osc", typeof(decimal)).Caption = "Schválil";
			this.Columns.Add("schv_osc_display", typeof(string));
			this.Columns.Add("vypl_dne", typeof(DateTime)).Caption = "dne";
			this.Columns.Add("vypl_osc", typeof(decimal)).Caption = "Vyplatil";
			this.Columns.Add("vypl_osc_display", typeof(string));
			this.Columns.Add("vypl_jak", typeof(string)).Caption = "vypl_jak";
			this.Columns.Add("vypl_jak_display", typeof(string));
			this.Columns.Add("vypl_doklad", typeof(string)).Caption = "Čís. dokladu";
			this.Columns.Add("cis_bk", typeof(string)).Caption = "Platební karta";
			this.Columns.Add("zauct_dne", typeof(DateTime)).Caption = "dne";
		}

		/// <summary>
		/// Serialization constructor; with [Serializable] it lets the table be rebuilt from
		/// SerializationInfo, where the columns come from the stream and not from the public
		/// constructor.
		/// </summary>
		protected DataTableSlcZalohy(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
