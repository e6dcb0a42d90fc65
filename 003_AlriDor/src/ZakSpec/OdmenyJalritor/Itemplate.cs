/*
 * Declares Itemplate as a public class with no members.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class Itemplate
    {
    }
}
