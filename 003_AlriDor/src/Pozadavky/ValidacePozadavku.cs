/*
 * Collects validation error strings. IsValid holds only while the list is empty, and Add merges in
 * another instance's errors.
 */
namespace AlriDor.Pozadavky
{
    using System.Collections.Generic;
    using System.Linq;

    public class ValidacePozadavku
	{
		private List<string> _errors = new List<string>();

		public ValidacePozadavku()
		{
			_errors = new List<string>();
		}
		
		public List<string>	Errors
		{
			get{return(_errors);}
			// If this is set to null, later Add, IsValid and ErrorsAll calls throw.
			set{_errors = value;}
		}

		public void	AddErrorMessage(string error)
		{
			// Null or empty messages are skipped, so they never make IsValid false.
			if(string.IsNullOrEmpty(error))
				return;
			_errors.Add(error);
		}

		public void	Add(ValidacePozadavku val)
		{
			if(val.Errors.Count>0)
				AddErrorMessages(val.Errors.ToArray());
		}
		public void	AddErrorMessages(string[] arr)
		{
			// Nothing is filtered here, so null or empty entries still count as errors.
			_errors.AddRange(arr);
		}
		
		public bool IsValid
		{
			get{return(_errors.Count==0);}
		}
		
		public string ErrorsAll
		{
			get
			{
				// For example, the errors "A" and "B" give "A B".
				return Errors.Count>0? string.Join(" ",Errors) : string.Empty;
			}
		}
	}
}
