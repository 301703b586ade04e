/*
 * Serializable builder item record; only its price is marked RemoteUpdatable.
 */
using BravoNo;
using System;

[Serializable]
public class BuilderItem
{
    public string id;
    public string name;
    [RemoteUpdatable] public int price;
}
