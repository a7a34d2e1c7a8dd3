/*
 * Defines the exceptions the restrictor registry raises for a duplicate registration and for a
 * failed singleton lookup.
 */
using System;

namespace LorroLor.Moderation2.API.Models
{
    public sealed class RestrictorAlreadyRegisteredException : Exception
    {
        public RestrictorAlreadyRegisteredException(string msg)
            :base(msg)
        {

        }
    }

    public sealed class RestrictorNotFoundException : Exception
    {
        public RestrictorNotFoundException(string msg)
            :base(msg)
        {

        }
    }
}
