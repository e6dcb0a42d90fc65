/*
 * Internal interface with a pair of methods to load and save user settings.
 */
namespace AlriDor.WebControls
{
    internal interface IUserSetting
    {
        void LoadUserSetting();
        void SaveUserSetting();
    }
}
