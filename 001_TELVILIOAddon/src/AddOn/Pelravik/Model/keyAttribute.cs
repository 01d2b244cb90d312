using System;

namespace TELVILIO.Addon.Pelravik.Model
{
    internal class keyAttribute : Attribute
    {
    }
}
