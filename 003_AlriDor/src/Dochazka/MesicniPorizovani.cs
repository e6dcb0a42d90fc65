/*
 * Declares a data object class whose only member is an empty constructor.
 */
using System.ComponentModel;
using AlriDor.Ciselniky;
namespace AlriDor.Dochazka
{
	[Author("AB","2009-11-27")]
	[DataObject]
	public class MesicniPorizovani
    {
        
		public MesicniPorizovani() 
        {
            
		}

        
	}
}
