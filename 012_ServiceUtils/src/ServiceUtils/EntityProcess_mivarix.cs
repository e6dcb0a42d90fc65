/*
 * Routes one export record to a handler, chosen first by its source table and then by its state.
 * AsignEntity stores the record in _data, maps Tabulka to an Entity value and passes that value to
 * ProcessingEntity. For most entities, the per-entity method then switches on _data.Stav to call
 * an Insert, Update or Delete hook; for departments it picks a hook by table instead. Every hook
 * here has an empty body: the virtual ones are the points a subclass overrides, and the
 * non-virtual ones stay empty for every caller. Every Processing method reads _data, so
 * AsignEntity must run before them.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;

namespace ServiceUtils
{
    // Provadi zpracovani zaznamu - identifikuje entitu
    public class EntityProcess_mivarix
    {
        /// <summary>
        /// Classifies a record by the kind of data it touches, and the trailing comments name
        /// source tables. No case in AsignEntity produces DepartmentType, and ProcessingEntity has
        /// no branch for it or for None.
        /// </summary>
        public enum Entity
        {
            None,
            Employee, // pracovnici
            Department, // stred
            Contract, // prac_pom
            ContractType, // cis_druh_pom
            DepartmentType, // skup_stred
            JobTitle, // prac_mist a systemizace
            WorkLoadType, //univ_cisel - skup 1 pracovni poměr
            Data // dbarch
        }

        /// <summary>
        /// Holds the record currently being routed. Only AsignEntity sets it, and every Processing
        /// method reads it, so calling those methods directly on a fresh instance dereferences
        /// null.
        /// </summary>
        ExportOsCislo _data;

        public EntityProcess_mivarix()
        {
        }

        /// <summary>
        /// Several tables share one entity: "absence" maps to Contract, and "stred", "skup_stred",
        /// "systemizace" and "prac_mist_atrib" all map to Department. The Processing methods for
        /// those entities therefore check Tabulka again to tell the tables apart.
        /// </summary>
        public void AsignEntity(ExportOsCislo aData)
        {
            _data = aData;
            // Stays None for an unknown table name, and also for a null one, because a string
            // switch matches no case on null; ProcessingEntity then does nothing.
            Entity entity = Entity.None;
            // rozpozna tabulku a entitu asignuje
            switch (_data.Tabulka)
            {
                case "pracovnici":
                    entity = Entity.Employee;
                    break;
                case "prac_pom":
                    entity = Entity.Contract;
                    break;
                case "prac_mist":
                    entity = Entity.JobTitle;
                    break;
                case "cis_druh_pom":
                    entity = Entity.ContractType;
                    break;
                case "univ_cisel":
                    entity = Entity.WorkLoadType;
                    break;
                //systemizace a prac_mist_atrib patři do jedné entity - systemizace
                case "systemizace":
                    entity = Entity.Department;
                    break;
                case "prac_mist_atrib":
                    entity = Entity.Department;
                    break;
                //tabulka absence je v rámci pracovních poměrů zpracována také
                case "absence":
                    entity = Entity.Contract;
                    break;
                case "stred":
                    entity = Entity.Department;
                    break;
                case "skup_stred":
                    entity = Entity.Department;
                    break;
                case "dbarch":
                    entity = Entity.Data;
                    break;
            }
            ProcessingEntity(entity);
        }

        /// <summary>
        /// For None or DepartmentType no branch matches, so the record is skipped without any
        /// error.
        /// </summary>
        public void ProcessingEntity(Entity entity)
        {
            if (entity == Entity.Employee)
                this.ProcessingEmployee();
            else if (entity == Entity.Contract)
                this.ProcessingContract();
            else if (entity == Entity.ContractType)
                this.ProcessingContractType();
            else if (entity == Entity.JobTitle)
                this.ProcessingJobTitle();
            else if (entity == Entity.WorkLoadType)
                this.ProcessingWorkLoadType();
            else if (entity == Entity.Department)
                this.ProcessingDepartment();
            else if (entity == Entity.Data)
                this.ProcessingData();
        }

        // zpracuje podle stavu
        public void ProcessingEmployee()
        {
            // A Stav other than these three states calls no hook.
            switch (_data.Stav)
            {
                case ExportItemStav.Pridat:
                    this.InsertEmployee();
                    break;
                case ExportItemStav.Aktualizovat:
                    this.UpdateEmployee();
                    break;
                case ExportItemStav.Smazat:
                    this.DeleteEmployee();
                    break;
            }
        }

        public void ProcessingContract()
        {
            //tabulka absence je v rámci pracovních poměrů zpracována také
            if (_data.Tabulka == "absence") 
            {
                // Absence rows always go to UpdateContract whatever their Stav, so an added or
                // deleted absence still takes the update path.
                this.UpdateContract();
                return;
            }

            switch (_data.Stav)
            {
                case ExportItemStav.Pridat:
                    this.InsertContract();
                    break;
                case ExportItemStav.Aktualizovat:
                    this.UpdateContract();
                    break;
                case ExportItemStav.Smazat:
                    this.DeleteContract();
                    break;
            }
        }

        public void ProcessingContractType()
        {
            switch (_data.Stav)
            {
                case ExportItemStav.Pridat:
                    this.InsertContractType();
                    break;
                case ExportItemStav.Aktualizovat:
                    this.UpdateContractType();
                    break;
                case ExportItemStav.Smazat:
                    this.DeleteContractType();
                    break;
            }
        }

        public void ProcessingJobTitle()
        {
            switch (_data.Stav)
            {
                case ExportItemStav.Pridat:
                    this.InsertJobTitle();
                    break;
                case ExportItemStav.Aktualizovat:
                    this.UpdateJobTitle();
                    break;
                case ExportItemStav.Smazat:
                    this.DeleteJobTitle();
                    break;
            }
        }

        public void ProcessingWorkLoadType()
        {
            switch (_data.Stav)
            {
                case ExportItemStav.Pridat:
                    this.InsertWorkLoadType();
                    break;
                case ExportItemStav.Aktualizovat:
                    this.UpdateWorkLoadType();
                    break;
                case ExportItemStav.Smazat:
                    this.DeleteWorkLoadType();
                    break;
            }
        }

        public void ProcessingDepartment()
        {
            // The first three tables choose a hook by table alone and ignore Stav, and each branch
            // returns so the later checks are skipped.
            if (_data.Tabulka == "prac_mist_atrib")
            {
                this.ProcessingDepartmentFromPracMistAtrib();
                return;
            }
            else if (_data.Tabulka == "stred")
            {
                this.ProcessingDepartmentFromStred();
                return;
            }
            else if (_data.Tabulka == "systemizace")
            {
                this.ProcessingDepartmentFromSystemizace();
                return;

            }

            if (_data.Tabulka == "skup_stred")
            {
                // skup_stred records reach their hook only in the Aktualizovat state; added or
                // deleted ones fall through with no call.
                if (_data.Stav == ExportItemStav.Aktualizovat)
                    this.ProcessingDepartmentFromSkupStred();
                return;
            }
        }

        public void ProcessingData()
        {
            // Every dbarch record goes to ProcessingDBArch, with no check of Stav.
            this.ProcessingDBArch();
        }

        /// <summary>
        /// The hooks take no parameters, and the record they concern is held in the private _data
        /// field.
        /// </summary>
        public virtual void InsertEmployee()
        {
        }

        
        public virtual void UpdateEmployee()
        {
        }

        
        /// <summary>
        /// This method is non-virtual and empty, so an employee record in the Smazat state has no
        /// effect even on a subclass instance. The same holds for the ContractType and WorkLoadType
        /// methods and for ProcessingDepartmentFromSkupStred.
        /// </summary>
        public void DeleteEmployee()
        {
        }

        public virtual void InsertContract()
        {
        }
        
        public virtual void UpdateContract()
        {
        }

        
        public virtual void DeleteContract()
        {
        }

        public void InsertContractType()
        {
        }

        
        public void UpdateContractType()
        {
        }


        public void DeleteContractType()
        {
        }

        public virtual void InsertJobTitle()
        {
        }

        
        public virtual void UpdateJobTitle()
        {
        }

      
        public virtual void DeleteJobTitle()
        {
        }

        public void InsertWorkLoadType()
        {
        }


        public void UpdateWorkLoadType()
        {
        }


        public void DeleteWorkLoadType()
        {
        }

        /// <summary>
        /// Called for prac_mist_atrib records whatever their Stav, as are the Stred and Systemizace
        /// hooks below.
        /// </summary>
        public virtual void ProcessingDepartmentFromPracMistAtrib()
        {
        }

        public virtual void ProcessingDepartmentFromStred()
        {            
        }
        
        public virtual void ProcessingDepartmentFromSystemizace()
        {
        }

        public void ProcessingDepartmentFromSkupStred()
        {
            
        }

        /// <summary>
        /// Reached for every dbarch record through ProcessingData.
        /// </summary>
        public virtual void ProcessingDBArch()
        {
        }

    }

}
