/*
 * Declares context-level enums for setting storage places, authorization outcomes, device kinds
 * and connection targets, plus a delegate that maps one DateTime to another.
 */
using System;
using BLToolkit.Data;
using System.Transactions;

using DomainModel.Core.Searching;

namespace DomainModel.Core.Context {
  public enum AppSettingStorage {
    Database,
    ClientDatabase,
    ConfigFileAppSettings,
    ConfigFileConnectionStrings,
    Environment,
    ZenleZaSetupFile
  }
  public delegate DateTime CurrentDateTimeHandler(DateTime current);
  public enum AuthorizationStatus {
    Authorized,
    NotAuthorized,
    ModuleNotLicensed
  }
  /// <summary>
  /// Values are explicit and not contiguous, since 4 to 9 are unnamed, so a cast from a stored
  /// integer can give an unnamed value.
  /// </summary>
  public enum DeviceType {
    Desktop = 1,
    PocketPC = 2,
    Palm = 3,
    PrintManager = 10,
    System = 11
  }
  public enum ConnectionType { Client, Session, Account, Drug, AMA, Sandbox, Formulary, BAM, Integration, Global }

}
