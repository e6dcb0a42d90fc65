/*
 * Declares TypSmeny, a private enumeration with four values, inside the partial class DochazkaD4,
 * adding no logic of its own.
 */
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Drawing.Diagrams;
using DocumentFormat.OpenXml.Office2010.Drawing;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Wordprocessing;
using ExpressionEvaluator;
using Itenso.TimePeriod;
using AlriDor;
using AlriDor.Dochazka.D4;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Org.BouncyCastle.Utilities.Bzip2;
using RestSharp;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.XPath;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {

        /// <summary>
        /// Being private and nested, the enum can be used only by code inside DochazkaD4, across
        /// all its partial declarations.
        /// </summary>
        private enum TypSmeny
        {
            /// <summary>
            /// With no explicit values, the members number from 0 in declaration order, so Ranni is
            /// 0 and BezSmeny is 3. Inserting a member earlier renumbers every member after it.
            /// </summary>
            Ranni,
            Odpol,
            Nocni,
            BezSmeny
        }
    }
}
