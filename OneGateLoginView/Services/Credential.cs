/*
 * Holds a user name and password; Inputed is true only when both are non-empty, and Clear sets
 * both to empty strings.
 */
using CsCore.Contract;
using CsCore;

namespace OneGateLoginView.Services;

//ユーザー資格情報
internal class Credential
{
    public string? UserName { get; set; }
    public string? Password { get; set; }

    public bool Inputed
    {
        get
        {
            return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password);
        }
    }

    public void Clear() {
        UserName = string.Empty;
        Password = string.Empty;
    }
}
