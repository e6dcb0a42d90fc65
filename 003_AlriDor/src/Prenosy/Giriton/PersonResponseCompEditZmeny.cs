/*
 * Compares two PersonResponse records field by field to tell whether a person's data differs,
 * returning the first non-zero field result. It uses _porovnat for nullable strings and
 * _porovnatPrice for wages. A result of 0 means every compared field matched. Several branches
 * return a fixed 1 regardless of argument order, so Compare(x, y) and Compare(y, x) can both be 1,
 * and the result signals a difference rather than an order.
 */
using System.Collections.Generic;

namespace AlriDor.Prenosy.Giriton
{
    public class PersonResponseCompEditZmeny : Comparer<PersonResponse>
    {

        /// <summary>
        /// definice kritéria pro rozpoznání shodnosti
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public override int Compare(PersonResponse x, PersonResponse y)
        {
            //Subtlety of implementing Compare "consistently": https://stackoverflow.com/questions/11606786/subtleties-of-implementing-compare-consistently
            if (_porovnat(x.number, y.number) != 0) return _porovnat(x.number, y.number);
            // firstName, lastName and the two dates call their own CompareTo directly, while the
            // other string fields go through the null-tolerant _porovnat.
            if (x.firstName.CompareTo(y.firstName) != 0) return x.firstName.CompareTo(y.firstName);
            if (x.lastName.CompareTo(y.lastName) != 0) return x.lastName.CompareTo(y.lastName);
            if (x.dateOfBirth.CompareTo(y.dateOfBirth) != 0) return x.dateOfBirth.CompareTo(y.dateOfBirth);
            if (x.employmentStartDate.CompareTo(y.employmentStartDate) != 0) return x.employmentStartDate.CompareTo(y.employmentStartDate);
            if (_porovnat(x.employmentContract, y.employmentContract) != 0) return _porovnat(x.employmentContract, y.employmentContract);
            if (_porovnatPrice(x.hourSalary, y.hourSalary) != 0) return _porovnatPrice(x.hourSalary, y.hourSalary);
            if (_porovnat(x.address.country, y.address.country) != 0) return _porovnat(x.address.country, y.address.country);
            if (_porovnat(x.address.city, y.address.city) != 0) return _porovnat(x.address.city, y.address.city);
            if (_porovnat(x.address.street, y.address.street) != 0) return _porovnat(x.address.street, y.address.street);
            if (_porovnat(x.address.postalCode, y.address.postalCode) != 0) return _porovnat(x.address.postalCode, y.address.postalCode);
            if (_porovnat(x.email, y.email) != 0) return _porovnat(x.email, y.email);
            if (_porovnat(x.phoneNumber, y.phoneNumber) != 0) return _porovnat(x.phoneNumber, y.phoneNumber);

            //ošetření oddělení
            if (x.departments.Count != 1 || y.departments.Count != 1) return 1;
            // This line is reached only when both persons have exactly one department. Any other
            // department count has already returned 1, so such persons never compare as equal.
            if (_porovnat(x.departments[0].name, y.departments[0].name) != 0) return _porovnat(x.departments[0].name, y.departments[0].name);

            if (_porovnat(x.jobPosition, y.jobPosition) != 0) return _porovnat(x.jobPosition, y.jobPosition);

            //pokud jsou obě data vyplněna a liší se
            if (x.employmentEndDate != null && y.employmentEndDate != null && x.employmentEndDate.CompareTo(y.employmentEndDate) != 0) return x.employmentEndDate.CompareTo(y?.employmentEndDate);
            //pokud jedno z obou je různé od null (výpověď je == !=null)
            if (x.employmentEndDate == null && y.employmentEndDate != null || x.employmentEndDate != null && y.employmentEndDate == null) return 1;

            // Returns 0 only when every compared field matches, and the end dates are either both
            // missing or both present and equal.
            return 0;
        }



        #region méně irelevantní

        /// <summary>
        /// string z Webu nemusí být null, ale může mieti definovanou hodnotu !!!
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private int _porovnat(string x, string y)
        {
            // Two nulls are equal. A null against a value gives 1 whichever side is null. Two
            // values use the culture-sensitive string CompareTo.
            if (x != null && y != null && x.CompareTo(y) != 0) return x.CompareTo(y);
            if (x == null && y != null || x != null && y == null) return 1;
            return 0;
        }


        /// <summary>
        /// MZDA
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private int _porovnatPrice(Price x, Price y)
        {
            // A missing Price is replaced by a default Price. For example, null against a Price
            // whose currency and sum equal the defaults gives 0, and any difference gives 1.
            if (x == null && y == null) return 0;
            Price xx = x == null ? new Price() : x;
            Price yy = y == null ? new Price() : y;
            if (xx.currency != yy.currency) return 1;
            if (xx.sum != yy.sum) return 1;
            return 0;
        }
        #endregion

    }
}
