/*
 * Names three userAccountControl bit flags for testing and combining.
 */
namespace AdsiEdit
{
    // userAccountControl のフラグ値
    enum UFValue
    {
        uf_account_disable = 0x2,
        uf_lockout = 0x10,
        uf_dont_expire_passwd = 0x10000
    }
}
