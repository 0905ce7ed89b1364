/*
 * Obsolete Menu subclass holding only a static instance reference.
 */
using UnityEngine;

[System.Obsolete]
public class MenuConfirm : Menu
{
    public static MenuConfirm S;
}
