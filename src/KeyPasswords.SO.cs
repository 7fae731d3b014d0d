/*
 * Asset holding two Android signing password strings as editable fields.
 */
using UnityEngine;

public class AndroidKeyPasswords : ScriptableObject
{
    public string KeyAliasPass;
    public string KeystorePass;
}
