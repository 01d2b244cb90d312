using System;

namespace TELVILIO.Addon.Global.Model
{
    internal class keyAttribute : Attribute
    {
    }
}
