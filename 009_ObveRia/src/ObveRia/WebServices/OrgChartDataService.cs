/*
 * Serves the Telerik RadOrgChart callbacks that fill a node's group section and its details
 * dialog. Both methods read the org-chart settings (Str_schema_init) from session under
 * RadOrgChartLoad.schema_session_key and fall back to a default instance when nothing is stored.
 * Both evaluate data as of today's date. LoadGroupItemData builds one item per employment relation
 * at the place given by the node id, and LoadNodeData delegates entirely to
 * RadOrgChartLoad.RenderNodeData.
 */
using System;
using System.ServiceModel.Activation;
using System.Web;
using System.Data.SqlClient;
using System.Collections.Generic;
using AlriDor.Obecne;
using AlriDor.Dochazka;
using Telerik.Web.UI;
using AlriDor.Funkce;
using AlriDor.Systemizace;

namespace ObveRia.WebServices
{
/// <summary>
/// Summary description for OrgChartDataService
/// </summary>
[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
public class OrgChartDataService : IOrgChartDataService
{    
    /// <summary>
    /// An empty node id yields an empty array; a non-numeric id makes Convert.ToInt32 throw.
    /// </summary>
    public OrgChartGroupItemData[] LoadGroupItemData(OrgChartNodeData node, IDictionary<string, object> context)
    {
        /* Parameters:
		 * OrgChartNodeData node,  instance of the selected node;
		 * IDictionary<string, object> context: context parameters from the component.
		 * Return type: OrgChartGroupItemData[] - an array with the nodes rendered in the Group section.
		*/

        DateTime PlatnostDens = DateTime.Now.Date;
        List<OrgChartGroupItemData> groupItems = new List<OrgChartGroupItemData>();
		if (!string.IsNullOrEmpty(node.Id)) {
            int idMistoStrom = Convert.ToInt32(node.Id);

            Str_schema_init schemaInit = new Str_schema_init();
            // Without stored settings the default Str_schema_init is used, so Id_schema and the
            // selection flags take their default values.
            if (SessionInfo.GetVariable(RadOrgChartLoad.schema_session_key) != null) schemaInit = (Str_schema_init)SessionInfo.GetVariable(RadOrgChartLoad.schema_session_key);

            int idSchema = schemaInit.Id_schema;

            RadOrgChartLoad.str_schema_komplet schemaItem = RadOrgChartLoad.LoadNastaveni(idSchema);

            List<StrPracPom> seznam = Prac_pom.GetPomeryPodleMista(idMistoStrom, PlatnostDens);
            foreach (StrPracPom z in seznam)
            {
                // When the starting place was chosen by selection and this node is that place,
                // only the relation of VychoziOsCislo is shown.
                if (schemaInit.VychoziMistoVyberem && idMistoStrom == schemaInit.VychoziMisto)
                    if (schemaInit.VychoziOsCislo != z.OsCislo) continue;

                OrgChartGroupItemData item = new OrgChartGroupItemData();
                // Each item's image is the employee photo page, limited to 75 by 75, on the
                // internal base URL.
                item.ImageUrl = AlriDor.Pozadavky.Pozadavek.UrlBaseInterni() + "/Obecne/EmployeePhoto.aspx?os_cislo=" + z.OsCislo + "&maxHeight=75&maxWidth=75";
                // Only configured rows of type "z" become fields; the inner check repeats this
                // filter.
                foreach (Str_schemata_radky r in schemaItem.radky_vybrane.FindAll(pp => pp.typ == "z"))
                {
                    if (r.typ == "z") { 
                        OrgChartRenderedFieldData fd = new OrgChartRenderedFieldData();
                        fd.Label = "";
                        string textRadku = "";
                        // A relation with OsCislo 0 gets fixed text for item "100000" instead of a
                        // lookup.
                        if (z.OsCislo==0 && r.polozka== "100000") textRadku = "neobsazeno";
                        else textRadku = RadOrgChartLoad.GetTextRadku(z.OsCislo, z.CisloPom, PlatnostDens, r.polozka);

                        fd.Text = textRadku;
 
                        // Except for items "100000" and "100002", the label is the first three
                        // characters of the description plus a dot, e.g. "Oddělení" gives "Odd.";
                        // a description shorter than three characters makes Substring throw.
                        if (r.polozka != "100000" && r.polozka != "100002") fd.Label = r.polozka_popis.Substring(0, 3) + ".";

                        // Fields with empty text are dropped, so an item may carry only its image.
                        if (!string.IsNullOrEmpty(fd.Text)) item.RenderedFieldsData.Add(fd);
                    }
                }

                groupItems.Add(item);
            }
		}

		//return the group items.
		return groupItems.ToArray();
	}	

    public OrgChartNodeData[] LoadNodeData(OrgChartNodeData node, IDictionary<string, object> context)
    {
        /* Parameters:
		 * OrgChartNodeData node, - instance of the selected node;
		 * IDictionary<string, object> context: context parameters from the component.
		 * Return type: OrgChartNodeData[]  - an array with the nodes rendered in the node details dialog.
		*/

        List<OrgChartNodeData> nodes = new List<OrgChartNodeData>();
        Str_schema_init schemaInit = new Str_schema_init();
        // Same session fallback as in LoadGroupItemData; PmVse is passed through unchanged.
        if (SessionInfo.GetVariable(RadOrgChartLoad.schema_session_key) != null)  schemaInit = (Str_schema_init)SessionInfo.GetVariable(RadOrgChartLoad.schema_session_key);
        nodes = RadOrgChartLoad.RenderNodeData(Convert.ToInt32(node.Id), schemaInit.Id_schema, DateTime.Now.Date, schemaInit.PmVse);
        return nodes.ToArray();
    }
}
}
