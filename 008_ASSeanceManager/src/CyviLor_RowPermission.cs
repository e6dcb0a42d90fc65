/*
 * Form for editing one free-text setting per user, stored as an info blob and linked to the user
 * through webapi_row_permiss. On load, the user list is filled from GetUsers. Picking a user loads
 * that user's id_permission and blob text into the fields and text box. Saving acts on the last
 * selected user. Empty text deletes the blob and the link row; other text saves the blob and then
 * inserts or updates the link.
 */
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ASSeanceManager
{
    public partial class CyviLor_RowPermission : Form
    {
        /// <summary>
        /// Blob id for the selected user; null when none is stored. _existPermission decides UPDATE
        /// versus INSERT on save.
        /// </summary>
        private int? _idPermission = null;
        private bool _existPermission = false;
        private string _userName = string.Empty;

        public CyviLor_RowPermission()
        {
            InitializeComponent();
        }

        private void CyviLor_RowPermission_Load(object sender, EventArgs e)
        {
            List<string> users = CyviLor_Data.GetUsers();

            if (users.Count > 0)
            {
                CB_Users.Items.AddRange(users.ToArray());
            }
        }

        private void CB_Users_SelectedIndexChanged(object sender, EventArgs e)
        {
            _userName = CB_Users.SelectedItem?.ToString();
            if (!string.IsNullOrEmpty(_userName))
            {
                string xmlData = string.Empty;
                string sql = "SELECT id_permission FROM webapi_row_permiss WHERE uzivatel = '" + CyviLor_Data.SqlText(_userName) + "'";

                _idPermission = SqlPrikaz.ExecuteScalarInt32(sql);

                if (_idPermission.HasValue)
                {
                    xmlData = SqlPrikaz.ExecuteScalarBlobString(_idPermission.Value);
                }

                TB_Xml.Text = xmlData;
                // A lifted comparison is false for null, so no stored id means the next save
                // inserts.
                _existPermission = _idPermission > 0;
            }
        }

        private void BTN_Save_Click(object sender, EventArgs e)
        {
            string xmlData = TB_Xml.Text;

            if (string.IsNullOrEmpty(_userName))
            {
                return;
            }

            if (string.IsNullOrEmpty(xmlData))
            {
                if (_idPermission.HasValue)
                {
                    // The blob is deleted first, then the user's link row.
                    SqlPrikaz.DeleteInfoBlob(107, _idPermission.Value);
                    SqlPrikaz.ExecuteNonQuery("DELETE FROM webapi_row_permiss WHERE uzivatel = '" + CyviLor_Data.SqlText(_userName) + "'");
                    _idPermission = null;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(_userName))
                {
                    // Passed by ref so the call can write back the blob id, which the following
                    // SQL then stores.
                    SqlPrikaz.SaveTextToInfoBlob(ref _idPermission, null, null, 107, null, null, xmlData, true, null, 0, null);
                }

                string sql = "INSERT INTO webapi_row_permiss (uzivatel, id_permission) VALUES ('" + CyviLor_Data.SqlText(_userName) + "', " + (_idPermission?.ToString() ?? "NULL") + ")";

                if (_existPermission)
                {
                    sql = "UPDATE webapi_row_permiss SET id_permission = " + (_idPermission?.ToString() ?? "NULL") + " WHERE uzivatel = '" + CyviLor_Data.SqlText(_userName) + "'";
                }

                SqlPrikaz.ExecuteNonQuery(sql);
            }

            // Recomputed so that repeated saves for the same user switch from INSERT to UPDATE, or
            // back after a delete.
            _existPermission = _idPermission > 0;
        }
    }
}
