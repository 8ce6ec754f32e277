/*
 * Lists four storage locations that a setting value may come from.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Linq.Expressions;
using BLToolkit.Mapping;
using System.Runtime.CompilerServices;

namespace DomainModel.Core.Context
{
    public enum AppSetttingStorage
    {
        /// <summary>
        /// This is the first member, so a default enum value means Database.
        /// </summary>
        Database,
        ConfigFileAppSettings,
        ConfigFileConnectionStrings,
        Environment
    }
}
