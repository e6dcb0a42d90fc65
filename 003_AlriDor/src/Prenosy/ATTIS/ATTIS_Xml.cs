/*
 * Builds an XML export file from the data that ATTIS_Data supplies. A Root object gets the current
 * time and empty transfer and sync identifiers. It is then filled with arrays of persons, work
 * positions, jobs, job types, departments and organisational hierarchy. Finally XmlSerializer
 * writes it to the given path. Jobs are built from the work position list, so work positions must
 * be fetched first.
 */
namespace AlriDor.Prenosy.ATTIS
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    using Telerik.Web.UI;
    #pragma warning disable CS8602
    #pragma warning disable CS8603
    public class ATTIS_Xml
    {
        public void CreateXml(string aFilePath)
        {
            Root lRoot = new Root();

            //nastavovanie nazvov root elementu
            lRoot.CreatedAt = DateTime.Now;
            // Empty strings rather than null make XmlSerializer write these elements out empty
            // instead of omitting them.
            lRoot.TransferIdentification = string.Empty;
            lRoot.SyncKeyIdentification = string.Empty;


            //vytvaranie datasetu
            ATTIS_Data lData = new ATTIS_Data();



            //vypisovanie hodnot do xml
            List<RootPerson> lRootPersonList = lData.GetPersonList();
            lRoot.PersonList = lRootPersonList.ToArray();


            List<RootWorkPosition> lRootWorkPositionList = lData.GetWorkPositionList();
            lRoot.WorkPositionList = lRootWorkPositionList.ToArray();

            // Reuses the work position list fetched above, which is why that call comes earlier.
            List<RootJob> lRootJobList = lData.GetJobList(lRootWorkPositionList);
            lRoot.JobList = lRootJobList.ToArray();


            List<RootJobType> lRootJobTypeList = lData.GetJobTypeList();
            lRoot.JobTypeList = lRootJobTypeList.ToArray();


            List<RootDepartment> lRootDepartmentList = lData.GetDepartmentList();
            lRoot.DepartmentList = lRootDepartmentList.ToArray();

            List<RootOrgHierarchy> lRootOrgHierarchyList = lData.GetOrgHierarchyList();
            lRoot.OrgHierarchyList = lRootOrgHierarchyList.ToArray();




            XmlSerializer lSerializer = new XmlSerializer(typeof(Root));
            // StreamWriter creates the file or overwrites an existing one at this path.
            TextWriter lWriter = new StreamWriter(aFilePath);
            lSerializer.Serialize(lWriter, lRoot);
            lWriter.Close();

        }
    }
}
