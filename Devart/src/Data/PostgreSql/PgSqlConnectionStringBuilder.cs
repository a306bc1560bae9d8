/*
 * Maps PostgreSQL connection-string keywords and their many alternative spellings onto typed
 * properties, so keyword text and property assignments describe the same settings. Every keyword
 * is resolved case-insensitively through the keywords table to a Keywords member, and that
 * member's integer is also the index of its canonical name in validKeywords. The indexer setter
 * converts a raw value and calls the matching property setter, which passes the canonical name to
 * SetValue and then caches the typed value in a field. GetAt reads those fields back and Reset
 * restores their defaults. Remove, Clear and ShouldSerialize translate aliases to canonical names
 * before calling the base class, and a nested converter lets a designer recreate an instance from
 * its ConnectionString.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Globalization;
using Devart.Common;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// ConnectionStringBuilderBase is a DbConnectionStringBuilder, as the cast in EquivalentTo shows.
  /// This class overrides its keyword members so that aliases, typed values and defaults are
  /// handled here rather than as plain strings.
  /// </summary>
  internal class PgSqlConnectionStringBuilder : ConnectionStringBuilderBase
  {

    #region Converters

    /// <summary>
    /// Design-time converter that keeps expandable display and adds one extra target,
    /// InstanceDescriptor. With it, a code serializer can emit a single call to the string
    /// constructor instead of assigning each property separately.
    /// </summary>
    internal sealed class PgSqlConnectionStringBuilderConverter : ExpandableObjectConverter
    {
      public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
      {
        // Claims InstanceDescriptor on top of whatever ExpandableObjectConverter already supports.
        // Every other target type is decided by the base.
        if (typeof(InstanceDescriptor) == destinationType)
          return true;
        return base.CanConvertTo(context, destinationType);
      }

      public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture,
        object value, Type destinationType)
      {
        // Checked before any comparison, so a null target type fails with ArgumentNullException
        // instead of silently falling through to the base.
        if (destinationType == null)
          throw new ArgumentNullException("destinationType");
        if (typeof(InstanceDescriptor) == destinationType)
        {
          // The as-cast turns a non-builder value, or null, into null. Such values skip the
          // descriptor path and reach the base conversion below.
          PgSqlConnectionStringBuilder options = value as PgSqlConnectionStringBuilder;
          if (options != null)
            return ConvertToInstanceDescriptor(options);
        }
        // Any target other than InstanceDescriptor, for example string, is left entirely to
        // ExpandableObjectConverter.
        return base.ConvertTo(context, culture, value, destinationType);
      }

      /// <summary>
      /// Finds the public constructor that takes one string and passes it the current
      /// ConnectionString. Recreating the object therefore replays the whole keyword text; a
      /// builder holding "Host=db;Port=5433" becomes new
      /// PgSqlConnectionStringBuilder("Host=db;Port=5433").
      /// </summary>
      private InstanceDescriptor ConvertToInstanceDescriptor(PgSqlConnectionStringBuilder options)
      {
        return new InstanceDescriptor(
          typeof(PgSqlConnectionStringBuilder).GetConstructor(new Type[] {typeof(string)}),
          new object[] {options.ConnectionString});
      }
    }

    #endregion

    #region Keywords

    /// <summary>
    /// One member per supported option. Its integer value is the index of its canonical name in
    /// validKeywords, and Clear and Values cast the integers 0 to Length-1 straight to this enum.
    /// Members and names must therefore be added, removed or reordered together, and a new member
    /// also needs cases in GetAt, Reset and the indexer.
    /// </summary>
    private enum Keywords
    {
      UserId,
      Password,
      Host,
      Port,
      Database,
      Unicode,
      Charset,
      Protocol,
      ConnectionTimeout,
      DefaultCommandTimeout,
      Pooling,
      MinPoolSize,
      MaxPoolSize,
      ConnectionLifetime,
      PersistSecurityInfo,
      IntegratedSecurity,
      Schema,
      SshHost,
      SshPort,
      SshUser,
      SshPassword,
      SshPrivateKey,
      SshPassphrase,
      SshAuthenticationType,
      SshCipherList,
      SshHostKey,
      SshStrictHostKeyChecking,
      SslMode,
      SslCipherList,
      SslCACert,
      SslCert,
      SslKey,
      SslTlsProtocol,
      SslOld,
      ProxyHost,
      ProxyPort,
      ProxyUser,
      ProxyPassword,
      Enlist,
      TransactionScopeLocal,
      AllowDateTimeOffset,
      KeepAlive,
      UnpreparedExecute,
      IgnoreUnnamedParameters,
      DefaultFetchAll,
      ApplicationName,
      ValidateConnection,
      InitializationCommand,
      RunOnceCommand,
      TransactionErrorBehavior,
      JoinStatementNotices,
      ForceIPv4,
    }  

    /// <summary>
    /// Canonical keyword for each Keywords member, in the same order. These are the names passed to
    /// the base class by Remove and ShouldSerialize, returned by Keys and used in error messages.
    /// For example, Keywords.Schema has index 16, which is "Initial Schema".
    /// </summary>
    private static readonly string[] validKeywords = new string[]
    {
      "User Id", 
      "Password", 
      "Host",
      "Port",
      "Database",
      "Unicode",
      "Character Set",
      "Protocol",
      "Connection Timeout",      
      "Default Command Timeout",
      "Pooling",
      "Min Pool Size",
      "Max Pool Size",
      "Connection Lifetime",
      "Persist Security Info",
      "Integrated Security",
      "Initial Schema",
      "SSH Host",
      "SSH Port",
      "SSH User",
      "SSH Password",
      "SSH Private Key",
      "SSH Passphrase",
      "SSH Authentication Type",
      "SSH Cipher List",
      "SSH Host Key",
      "SSH Strict Host Key Checking",
      "SSLMode",
      "SSL Cipher List",
      "SSL CA Cert",
      "SSL Cert",
      "SSL Key",
      "SSL TLS Protocol",
      "SSL Old",
      "Proxy Host",
      "Proxy Port",
      "Proxy User",
      "Proxy Password",
      "Enlist",
      "Transaction Scope Local",
      "AllowDateTimeOffset",
      "Keep Alive",
      "Unprepared Execute",
      "Ignore Unnamed Parameters",
      "Default FetchAll",
      "ApplicationName",
      "Validate Connection",
      "Initialization Command",
      "Run Once Command",
      "Transaction Error Behavior",
      "Join Statement Notices",
      "Force IPv4"
    };
    
    /// <summary>
    /// Lookup from every accepted spelling to its Keywords member, compared with OrdinalIgnoreCase,
    /// so "UID", "uid" and "User Id" all resolve to UserId. Several spellings share one member. An
    /// option with no entry here cannot be reached: GetIndex throws and TryGetValue returns false.
    /// The initializer uses Add, so two keys that differ only in case would throw when the type is
    /// first initialized.
    /// </summary>
    private static readonly Hashtable keywords = new Hashtable(StringComparer.OrdinalIgnoreCase)
    {
      { "User Id", Keywords.UserId },
      { "UserId", Keywords.UserId },
      { "Password", Keywords.Password },
      { "Host", Keywords.Host },
      { "Database", Keywords.Database },
      { "Port", Keywords.Port },
      { "Connection Timeout", Keywords.ConnectionTimeout },
      { "Default Command Timeout", Keywords.DefaultCommandTimeout },
      { "Character Set", Keywords.Charset },
      { "Unicode", Keywords.Unicode },
      { "Protocol", Keywords.Protocol },
      { "Pooling", Keywords.Pooling },
      { "Min Pool Size", Keywords.MinPoolSize },
      { "Max Pool Size", Keywords.MaxPoolSize },
      { "Connection Lifetime", Keywords.ConnectionLifetime },
     
      { "user", Keywords.UserId },
      { "uid", Keywords.UserId },
      { "pwd", Keywords.Password },
      { "extuid", Keywords.UserId },
      { "extpwd", Keywords.Password },
      { "data source", Keywords.Host },
      { "server", Keywords.Host },
      { "connect timeout", Keywords.ConnectionTimeout },
      { "charset", Keywords.Charset },
      { "initial schema", Keywords.Schema },
      { "schema", Keywords.Schema },

      { "Persist Security Info", Keywords.PersistSecurityInfo },
      { "Integrated Security", Keywords.IntegratedSecurity },
      { "IntegratedSecurity", Keywords.IntegratedSecurity },

      { "SSH Host", Keywords.SshHost },
      { "SSH Port", Keywords.SshPort },
      { "SSH User", Keywords.SshUser },
      { "SSH Password", Keywords.SshPassword },
      { "SSH Cipher List", Keywords.SshCipherList },
      { "SSH Private Key", Keywords.SshPrivateKey },
      { "SSH Passphrase", Keywords.SshPassphrase },
      { "SSH Authentication Type", Keywords.SshAuthenticationType },
      { "SSH Host Key", Keywords.SshHostKey },
      { "SSH Strict Host Key Checking", Keywords.SshStrictHostKeyChecking },
      { "SSH StrictHostKeyChecking", Keywords.SshStrictHostKeyChecking },

      { "SSLMode", Keywords.SslMode },
      { "SSL Mode", Keywords.SslMode },
      { "SSL Cipher List", Keywords.SslCipherList },
      { "SSL CA Cert", Keywords.SslCACert },
      { "SSL Cert", Keywords.SslCert },
      { "SSL Key", Keywords.SslKey },
      { "SSL TLS Protocol", Keywords.SslTlsProtocol },
      { "SSL TLSProtocol", Keywords.SslTlsProtocol },
      { "SSL Old", Keywords.SslOld },
      { "SSLOld", Keywords.SslOld },

      { "Proxy Host", Keywords.ProxyHost },
      { "Proxy Port", Keywords.ProxyPort },
      { "Proxy User", Keywords.ProxyUser },
      { "Proxy Password", Keywords.ProxyPassword },

      { "Enlist", Keywords.Enlist },
      { "Transaction Scope Local", Keywords.TransactionScopeLocal },

      { "AllowDateTimeOffset", Keywords.AllowDateTimeOffset },
      { "Allow DateTimeOffset", Keywords.AllowDateTimeOffset },

      { "Keep Alive", Keywords.KeepAlive },
      { "KeepAlive", Keywords.KeepAlive },

      { "UnpreparedExecute", Keywords.UnpreparedExecute },
      { "Unprepared Execute", Keywords.UnpreparedExecute },

      { "IgnoreUnnamedParameters", Keywords.IgnoreUnnamedParameters },
      { "Ignore Unnamed Parameters", Keywords.IgnoreUnnamedParameters },

      { "DefaultFetchAll", Keywords.DefaultFetchAll },
      { "Default FetchAll", Keywords.DefaultFetchAll },
      { "Default Fetch All", Keywords.DefaultFetchAll },

      { "ApplicationName", Keywords.ApplicationName },
      { "Application Name", Keywords.ApplicationName },

      { "Validate Connection", Keywords.ValidateConnection },
      { "ValidateConnection", Keywords.ValidateConnection },
      { "Initialization Command", Keywords.InitializationCommand },
      { "InitializationCommand", Keywords.InitializationCommand },
      { "Run Once Command", Keywords.RunOnceCommand },
      { "RunOnceCommand", Keywords.RunOnceCommand },
      { "TransactionErrorBehavior", Keywords.TransactionErrorBehavior },
      { "Transaction Error Behavior", Keywords.TransactionErrorBehavior },

      { "JoinStatementNotices", Keywords.JoinStatementNotices },
      { "Join Statement Notices", Keywords.JoinStatementNotices },

      { "Force IPv4", Keywords.ForceIPv4 },
      { "ForceIPv4", Keywords.ForceIPv4 },
    };

    #endregion

    #region Properties
    
    /// <summary>
    /// The field initializers in this region are the defaults a fresh builder reports through
    /// getters, GetAt, Keys and Values. Reset writes the same values back, so any changed default
    /// must be changed in both places. Pooling starts enabled.
    /// </summary>
    private bool pooling = true;

    /// <summary>
    /// RefreshProperties.All makes a property grid re-read every property after this one changes.
    /// Every option in the region carries it, so dependent values displayed elsewhere in the grid
    /// stay current.
    /// </summary>
    [RefreshProperties(RefreshProperties.All)]
    [Category("Pooling")]
    [ResourceDescription("DbConnectionString_Pooling")]
    [DisplayName("Pooling")]
    public bool Pooling
    {
      get { return pooling; }
      // As in every setter in this region, the canonical keyword is handed to SetValue first, and
      // only then is the typed value stored in the field. The getter, GetAt and Reset all work on
      // that field.
      set { this.SetValue("Pooling", value); pooling = value; }
    }

    /// <summary>
    /// Starts at 0, the same value Reset restores.
    /// </summary>
    private int minPoolSize;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Pooling")]
    [ResourceDescription("DbConnectionString_MinPoolSize")]
    [DisplayName("Min Pool Size")]
    public int MinPoolSize
    {
      get { return minPoolSize; }
      set { this.SetValue("Min Pool Size", value); minPoolSize = value; }
    }

    /// <summary>
    /// Upper pool limit, defaulting to 100. Reset restores the same number.
    /// </summary>
    private int maxPoolSize = 100;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Pooling")]
    [ResourceDescription("DbConnectionString_MaxPoolSize")]
    [DisplayName("Max Pool Size")]
    public int MaxPoolSize
    {
      get { return maxPoolSize; }
      set { this.SetValue("Max Pool Size", value); maxPoolSize = value; }
    }

    /// <summary>
    /// Starts at 0, and Reset sets it back to 0.
    /// </summary>
    private int connectionLifetime;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Pooling")]
    [ResourceDescription("DbConnectionString_ConnectionLifetime")]
    [DisplayName("Connection Lifetime")]
    public int ConnectionLifetime
    {
      get { return connectionLifetime; }
      set { this.SetValue("Connection Lifetime", value); connectionLifetime = value; }
    }

    /// <summary>
    /// String options start as "" rather than null, so their getters return "" until a value is
    /// set. Reset also writes "" rather than null.
    /// </summary>
    private string userId = "";

    [RefreshProperties(RefreshProperties.All)]
    [Category("Security")]
    [ResourceDescription("DbConnectionString_UserId")]
    [DisplayName("User Id")]
    public string UserId
    {
      get { return userId; }
      set { this.SetValue("User Id", value); userId = value; }
    }

    private string password = "";

    /// <summary>
    /// PasswordPropertyText(true) makes a property grid mask the value as it is typed and
    /// displayed.
    /// </summary>
    [RefreshProperties(RefreshProperties.All)]
    [Category("Security")]
    [ResourceDescription("DbConnectionString_Password")]
    [PasswordPropertyText(true)]
    [DisplayName("Password")]
    public string Password
    {
      get { return password; }
      set { this.SetValue("Password", value); password = value; }
    }

    private string host = "";

    /// <summary>
    /// The editor is named by an assembly-qualified type string rather than a typeof reference. The
    /// type is resolved only when a property grid asks for an editor for Host.
    /// </summary>
    [Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionHostEditor, Devart.Data.PostgreSql.Design, Version=7.20.1782.0, Culture=neutral, PublicKeyToken=09af7300eec23701",
      "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Source")]
    [ResourceDescription("DbConnectionString_Host")]
    [DisplayName("Host")]
    public string Host
    {
      get { return host; }
      set { this.SetValue("Host", value); host = value; }
    }

    /// <summary>
    /// Database is one of the five fields EquivalentTo compares when loginOnly is true.
    /// </summary>
    private string database = "";

    [Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderDatabaseEditor, Devart.Data.PostgreSql.Design, Version=7.20.1782.0, Culture=neutral, PublicKeyToken=09af7300eec23701",
      "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Source")]
    [ResourceDescription("DbConnectionString_Database")]
    [DisplayName("Database")]
    public string Database
    {
      get { return database; }
      set { this.SetValue("Database", value); database = value; }
    }

    /// <summary>
    /// 5432 matches both the DefaultValue attribute and the value Reset restores. With DefaultValue
    /// present, a property grid can show whether the port differs from 5432 and can reset it.
    /// </summary>
    private int port = 5432;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Source")]
    [ResourceDescription("DbConnectionString_Port")]
    [DefaultValue(5432)]
    [DisplayName("Port")]
    public int Port
    {
      get { return port; }
      set { this.SetValue("Port", value); port = value; }
    }

    /// <summary>
    /// Defaults of 15 here and 30 for DefaultCommandTimeout are the values Reset returns to.
    /// </summary>
    private int connectionTimeout = 15;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Initialization")]
    [ResourceDescription("DbConnectionString_ConnectionTimeout")]
    [DisplayName("Connection Timeout")]
    public int ConnectionTimeout
    {
      get { return connectionTimeout; }
      set { this.SetValue("Connection Timeout", value); connectionTimeout = value; }
    }

    private int defaultCommandTimeout = 30;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Initialization")]
    [ResourceDescription("DbConnectionString_DefaultCommandTimeout")]
    [DisplayName("Default Command Timeout")]
    public int DefaultCommandTimeout
    {
      get { return defaultCommandTimeout; }
      set { this.SetValue("Default Command Timeout", value); defaultCommandTimeout = value; }
    }

    /// <summary>
    /// Reached through the keywords "Character Set" and "charset"; the canonical name stored is
    /// "Character Set".
    /// </summary>
    private string charset = "";

    [Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderCharSetEditor, Devart.Data.PostgreSql.Design, Version=7.20.1782.0, Culture=neutral, PublicKeyToken=09af7300eec23701",
      "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Initialization")]
    [ResourceDescription("DbConnectionString_CharSet")]
    [DisplayName("Character Set")]
    public string Charset
    {
      get { return charset; }
      set { this.SetValue("Character Set", value); charset = value; }
    }

    /// <summary>
    /// Undefined corresponds to the empty string in ProtocolToString, and ConvertToProtocol maps ""
    /// back to Undefined.
    /// </summary>
    private ProtocolVersion protocol = ProtocolVersion.Undefined;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Initialization")]
    [ResourceDescription("DbConnectionString_Protocol")]
    [DisplayName("Protocol")]
    public ProtocolVersion Protocol
    {
      get { return protocol; }
      // The enum is passed to SetValue in its string form, so Ver30 becomes "3". Reparsing that
      // text through the indexer and ConvertToProtocol gives Ver30 again.
      set { this.SetValue("Protocol", ProtocolToString(value)); protocol = value; }
    }

    /// <summary>
    /// Starts false, and Reset sets it back to false.
    /// </summary>
    private bool unicode;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Initialization")]
    [ResourceDescription("DbConnectionString_Unicode")]
    [DisplayName("Unicode")]
    public bool Unicode
    {
      get { return unicode; }
      set { this.SetValue("Unicode", value); unicode = value; }
    }


    /// <summary>
    /// The property is named Schema, but its canonical keyword is "Initial Schema". The lookup
    /// table also accepts "schema" and "initial schema" for it.
    /// </summary>
    private string schema = string.Empty;

    [Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderInitialSchemaEditor, Devart.Data.PostgreSql.Design, Version=7.20.1782.0, Culture=neutral, PublicKeyToken=09af7300eec23701",
      "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Source")]
    [ResourceDescription("DbConnectionString_InitialSchema")]
    [DisplayName("Initial Schema")]
    public string Schema
    {
      get { return schema; }
      set { this.SetValue("Initial Schema", value); schema = value; }
    }


    /// <summary>
    /// Starts false, and Reset sets it back to false.
    /// </summary>
    private bool persistSecurityInfo;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Security")]
    [ResourceDescription("DbConnectionString_PersistSecurityInfo")]
    [DisplayName("Persist Security Info")]
    public bool PersistSecurityInfo
    {
      get { return persistSecurityInfo; }
      set { this.SetValue("Persist Security Info", value); persistSecurityInfo = value; }
    }

    /// <summary>
    /// GetProperties gives this property a replacement descriptor that keeps its read-only flag and
    /// refreshes the grid when the value changes.
    /// </summary>
    private bool integratedSecurity;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Security")]
    [ResourceDescription("PgSqlConnectionString_IntegratedSecurity")]
    [DisplayName("Integrated Security")]
    public bool IntegratedSecurity
    {
      get { return integratedSecurity; }
      set { this.SetValue("Integrated Security", value); integratedSecurity = value; }
    }

    /// <summary>
    /// The SSH string options start as "", the same value Reset writes back.
    /// </summary>
    private string sshHost = "";

    [RefreshProperties(RefreshProperties.All)]
    [Category("SSH")]
    [ResourceDescription("SshOptions_Host")]
    [DisplayName("SSH Host")]
    public string SshHost
    {
      get { return sshHost; }
      set { this.SetValue("SSH Host", value); sshHost = value; }
    }

    /// <summary>
    /// Default SSH port is 22, matching Reset.
    /// </summary>
    private int sshPort = 22;

    [RefreshProperties(RefreshProperties.All)]
    [Category("SSH")]
    [ResourceDescription("SshOptions_Port")]
    [DisplayName("SSH Port")]
    public int SshPort
    {
      get { return sshPort; }
      set { this.SetValue("SSH Port", value); sshPort = value; }
    }

    private string sshUser = "";

    [RefreshProperties(RefreshProperties.All)]
    [Category("SSH")]
    [ResourceDescription("SshOptions_User")]
    [DisplayName("SSH User")]
    public string SshUser
    {
      get { return sshUser; }
      set { this.SetValue("SSH User", value); sshUser = value; }
    }

    private string sshPassword = "";

    [RefreshProperties(RefreshProperties.All)]
    [Category("SSH")]
    [ResourceDescription("SshOptions_Password")]
    [PasswordPropertyText(true)]
    [DisplayName("SSH Password")]
    public string SshPassword
    {
      get { return sshPassword; }
      set { this.SetValue("SSH Password", value); sshPassword = value; }
    }

    private string sshCipherList = "";

    [RefreshProperties(RefreshProperties.All)]
    [Category("SSH")]
    [ResourceDescription("SshOptions_CipherList")]
    [DisplayName("SSH Cipher List")]
    public string SshCipherList
    {
      get { return sshCipherList; }
      set { this.SetValue("SSH Cipher List", value); sshCipherList = value; }
    }

    /// <summary>
    /// Holds text only; the editor named above supplies the value at design time.
    /// </summary>
    private string sshPrivateKey = "";

    [Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderSshPrivateKeyEditor, Devart.Data.PostgreSql.Design, Version=7.20.1782.0, Culture=neutral, PublicKeyToken=09af7300eec23701",
      "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("SSH")]
    [ResourceDescription("SshOptions_PrivateKey")]
    [DisplayName("SSH Private Key")]
    public string SshPrivateKey
    {
      get { return sshPrivateKey; }
      set { this.SetValue("SSH Private Key", value); sshPrivateKey = value; }
    }

    private string sshPassphrase = "";

    [RefreshProperties(RefreshProperties.All)]
    [Category("SSH")]
    [ResourceDescription("")]
    [PasswordPropertyText(true)]
    [DisplayName("SSH Passphrase")]
    public string SshPassphrase
    {
      get { return sshPassphrase; }
      set { this.SetValue("SSH Passphrase", value); sshPassphrase = value; }
    }

    /// <summary>
    /// Password is the default authentication type, and Reset restores it.
    /// </summary>
    private SshAuthenticationType sshAuthenticationType = SshAuthenticationType.Password;

    [RefreshProperties(RefreshProperties.All)]
    [Category("SSH")]
    [ResourceDescription("SshOptions_AuthenticationType")]
    [DisplayName("SSH Authentication Type")]
    public SshAuthenticationType SshAuthenticationType
    {
      get { return sshAuthenticationType; }
      // value.ToString() yields the member name, such as "PublicKey".
      // ConvertToSshAuthenticationType accepts that name back after lowering it to "publickey".
      set { this.SetValue("SSH Authentication Type", value.ToString()); sshAuthenticationType = value; }
    }

    private string sshHostKey = "";

    [Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderSshHostKeyEditor, Devart.Data.PostgreSql.Design, Version=7.20.1782.0, Culture=neutral, PublicKeyToken=09af7300eec23701",
      "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("SSH")]
    [ResourceDescription("SshOptions_HostKey")]
    [DisplayName("SSH Host Key")]
    public string SshHostKey
    {
      get { return sshHostKey; }
      set { this.SetValue("SSH Host Key", value.ToString()); sshHostKey = value; }
    }

    /// <summary>
    /// Starts false, and Reset sets it back to false.
    /// </summary>
    private bool sshStrictHostKeyChecking = false;

    [RefreshProperties(RefreshProperties.All)]
    [Category("SSH")]
    [ResourceDescription("SshOptions_Strict_Host_Key_Checking")]
    [DisplayName("SSH Strict Host Key Checking")]
    public bool SshStrictHostKeyChecking
    {
      get { return sshStrictHostKeyChecking; }
      // Unlike the other Boolean setters, this one passes the text "True" or "False" to SetValue
      // instead of the bool itself.
      set { this.SetValue("SSH Strict Host Key Checking", value.ToString()); sshStrictHostKeyChecking = value; }
    }

    /// <summary>
    /// Disable is the default mode, matching Reset.
    /// </summary>
    private SslMode sslMode = SslMode.Disable;

    [RefreshProperties(RefreshProperties.All)]
    [Category("SSL")]
    [ResourceDescription("SslOptions_SSLMode")]
    [DisplayName("SSLMode")]
    public SslMode SslMode
    {
      get { return sslMode; }
      // SetValue receives the capitalised name, for example "Require", which ConvertToSslMode
      // accepts back after lowering.
      set { this.SetValue("SSLMode", SslModeToString(value)); sslMode = value; }
    }

    /// <summary>
    /// The SSL string options start as "", the same value Reset writes back.
    /// </summary>
    private string sslCipherList = "";

    [RefreshProperties(RefreshProperties.All)]
    [Category("SSL")]
    [ResourceDescription("SslOptions_CipherList")]
    [DisplayName("SSL Cipher List")]
    public string SslCipherList
    {
      get { return sslCipherList; }
      set { this.SetValue("SSL Cipher List", value); sslCipherList = value; }
    }

    private string sslCACert = "";

    [Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderSslCACertEditor, Devart.Data.PostgreSql.Design, Version=7.20.1782.0, Culture=neutral, PublicKeyToken=09af7300eec23701",
      "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("SSL")]
    [ResourceDescription("SslOptions_CACert")]
    [DisplayName("SSL CA Cert")]
    public string SslCACert
    {
      get { return sslCACert; }
      set { this.SetValue("SSL CA Cert", value); sslCACert = value; }
    }

    private string sslCert = "";

    [Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderSslCertEditor, Devart.Data.PostgreSql.Design, Version=7.20.1782.0, Culture=neutral, PublicKeyToken=09af7300eec23701",
      "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("SSL")]
    [ResourceDescription("SslOptions_Cert")]
    [DisplayName("SSL Cert")]
    public string SslCert
    {
      get { return sslCert; }
      set { this.SetValue("SSL Cert", value); sslCert = value; }
    }

    private string sslKey = "";

    [Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderSslKeyEditor, Devart.Data.PostgreSql.Design, Version=7.20.1782.0, Culture=neutral, PublicKeyToken=09af7300eec23701",
      "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [RefreshProperties(RefreshProperties.All)]
    [Category("SSL")]
    [ResourceDescription("SslOptions_Key")]
    [DisplayName("SSL Key")]
    public string SslKey
    {
      get { return sslKey; }
      set { this.SetValue("SSL Key", value); sslKey = value; }
    }

    private string sslTlsProtocol = "";

    [RefreshProperties(RefreshProperties.All)]
    [Category("SSL")]
    [ResourceDescription("SslOptions_TlsProtocol")]
    [DisplayName("SSL TLS Protocol")]
    public string SslTlsProtocol
    {
      get { return sslTlsProtocol; }
      set { this.SetValue("SSL TLS Protocol", value); sslTlsProtocol = value; }
    }

    /// <summary>
    /// Starts false, and Reset sets it back to false.
    /// </summary>
    private bool sslOld = false;

    /// <summary>
    /// Protected and without designer attributes, unlike its neighbours. It is still readable and
    /// writable through the indexer using the keywords "SSL Old" or "SSLOld".
    /// </summary>
    protected bool SslOld
    {
      get { return sslOld; }
      set { this.SetValue("SSL Old", value); sslOld = value; }
    }

    /// <summary>
    /// The four proxy properties have no fields of their own; they read and write this object. It
    /// is created with an empty host, user and password and port 3128, the same values Reset
    /// applies one by one.
    /// </summary>
    private ProxyOptions proxyOptions = new ProxyOptions("", 3128, "", "");

    [RefreshProperties(RefreshProperties.All)]
    [Category("Proxy Options")]
    [ResourceDescription("ProxyOptions_Host")]
    [DisplayName("Proxy Host")]
    public string ProxyHost
    {
      get { return proxyOptions.GetHost(); }
      set { this.SetValue("Proxy Host", value); proxyOptions.SetHost(value); }
    }

    [RefreshProperties(RefreshProperties.All)]
    [Category("Proxy Options")]
    [ResourceDescription("ProxyOptions_Port")]
    [DisplayName("Proxy Port")]
    public int ProxyPort
    {
      get { return proxyOptions.GetPort(); }
      set { this.SetValue("Proxy Port", value); proxyOptions.SetPort(value); }
    }

    [RefreshProperties(RefreshProperties.All)]
    [Category("Proxy Options")]
    [ResourceDescription("ProxyOptions_User")]
    [DisplayName("Proxy User")]
    public string ProxyUser
    {
      get { return proxyOptions.GetUser(); }
      set { this.SetValue("Proxy User", value); proxyOptions.SetUser(value); }
    }

    [RefreshProperties(RefreshProperties.All)]
    [Category("Proxy Options")]
    [ResourceDescription("ProxyOptions_Password")]
    [DisplayName("Proxy Password")]
    public string ProxyPassword
    {
      get { return proxyOptions.GetPassword(); }
      set { this.SetValue("Proxy Password", value); proxyOptions.SetPassword(value); }
    }

    /// <summary>
    /// Enlist starts true, and Reset restores true.
    /// </summary>
    private bool enlist = true;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Behaviour")]
    [ResourceDescription("DbConnectionString_Enlist")]
    [DisplayName("Enlist")]
    public bool Enlist
    {
      get { return enlist; }
      set { this.SetValue("Enlist", value); enlist = value; }
    }

    private bool transactionScopeLocal = false;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Behaviour")]
    [ResourceDescription("DbConnectionString_TransactionScopeLocal")]
    [DisplayName("Transaction Scope Local")]
    public bool TransactionScopeLocal
    {
      get { return transactionScopeLocal; }
      set { this.SetValue("Transaction Scope Local", value); transactionScopeLocal = value; }
    }

    /// <summary>
    /// Starts false, and Reset sets it back to false.
    /// </summary>
    private bool allowDateTimeOffset = false;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Behaviour")]
    [ResourceDescription("PgSqlConnectionString_AllowDateTimeOffset")]
    [DisplayName("AllowDateTimeOffset")]
    public bool AllowDateTimeOffset
    {
      get { return allowDateTimeOffset; }
      set { this.SetValue("AllowDateTimeOffset", value); allowDateTimeOffset = value; }
    }

    /// <summary>
    /// 0 matches both DefaultValue(0) and the value Reset writes back.
    /// </summary>
    private int keepAlive = 0;

    [DefaultValue(0)]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Initialization")]
    [ResourceDescription("PgSqlConnectionString_KeepAlive")]
    [DisplayName("Keep Alive")]
    public int KeepAlive
    {
      get { return keepAlive; }
      set { this.SetValue("Keep Alive", value); keepAlive = value; }
    }

    /// <summary>
    /// Starts false, and Reset sets it back to false.
    /// </summary>
    private bool unpreparedExecute = false;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Behaviour")]
    [ResourceDescription("PgSqlConnectionString_UnpreparedExecute")]
    [DisplayName("Unprepared Execute")]
    public bool UnpreparedExecute
    {
      get { return unpreparedExecute; }
      set { this.SetValue("Unprepared Execute", value); unpreparedExecute = value; }
    }

    private bool ignoreUnnamedParameters = false;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Behaviour")]
    [ResourceDescription("PgSqlConnectionString_IgnoreUnnamedParameters")]
    [DisplayName("Ignore Unnamed Parameters")]
    public bool IgnoreUnnamedParameters
    {
      get { return ignoreUnnamedParameters; }
      set { this.SetValue("Ignore Unnamed Parameters", value); ignoreUnnamedParameters = value; }
    }

    /// <summary>
    /// DefaultFetchAll starts true, and Reset restores true.
    /// </summary>
    private bool defaultFetchAll = true;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Initialization")]
    [ResourceDescription("PgSqlConnectionString_DefaultFetchAll")]
    [DisplayName("Default FetchAll")]
    public bool DefaultFetchAll
    {
      get { return defaultFetchAll; }
      set { this.SetValue("Default FetchAll", value); defaultFetchAll = value; }
    }

    /// <summary>
    /// Starts as "", the same value Reset writes back.
    /// </summary>
    private string applicationName = "";

    [RefreshProperties(RefreshProperties.All)]
    [Category("Initialization")]
    [ResourceDescription("PgSqlConnectionString_ApplicationName")]
    [DisplayName("ApplicationName")]
    public string ApplicationName
    {
      get { return applicationName; }
      set { this.SetValue("ApplicationName", value); applicationName = value; }
    }

    /// <summary>
    /// Starts false, and Reset sets it back to false.
    /// </summary>
    private bool validateConnection = false;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Behaviour")]
    [ResourceDescription("DbConnectionString_ValidateConnection")]
    [DisplayName("Validate Connection")]
    public bool ValidateConnection
    {
      get { return validateConnection; }
      set { this.SetValue("Validate Connection", value); validateConnection = value; }
    }

    /// <summary>
    /// None is the default behaviour, matching Reset.
    /// </summary>
    private TransactionErrorBehavior transactionErrorBehavior = TransactionErrorBehavior.None;

    [RefreshProperties(RefreshProperties.All)]
    [Category("Behaviour")]
    [ResourceDescription("PgSqlConnectionString_TransactionErrorBehavior")]
    [DisplayName("Transaction Error Behavior")]
    public TransactionErrorBehavior TransactionErrorBehavior
    {
      get { return transactionErrorBehavior; }
      // None is stored as "" and RollbackTransaction as "RollbackTransaction". Both strings parse
      // back through ConvertToTransactionErrorBehavior.
      set { this.SetValue("Transaction Error Behavior", TransactionErrorBehaviorToString(value)); transactionErrorBehavior = value; }
    }

    /// <summary>
    /// Starts true, matching DefaultValue(true) and Reset.
    /// </summary>
    private bool joinStatementNotices = true;

    [DefaultValue(true)]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Behaviour")]
    [ResourceDescription("PgSqlConnectionString_JoinStatementNotices")]
    [DisplayName("Join Statement Notices")]
    public bool JoinStatementNotices
    {
      get { return joinStatementNotices; }
      set { this.SetValue("Join Statement Notices", value); joinStatementNotices = value; }
    }

    /// <summary>
    /// Starts false, matching DefaultValue(false) and Reset.
    /// </summary>
    private bool forceIPv4 = false;

    [DefaultValue(false)]
    [RefreshProperties(RefreshProperties.All)]
    [Category("Behaviour")]
    [ResourceDescription("PgSqlConnectionString_ForceIPv4")]
    [DisplayName("Force IPv4")]
    public bool ForceIPv4
    {
      get { return forceIPv4; }
      set { this.SetValue("force IPv4", value); forceIPv4 = value; }
    }

    #endregion

    /// <summary>
    /// An explicit static constructor, even an empty one, means the type is not marked
    /// beforefieldinit. The static keyword tables are therefore initialized when the type is first
    /// used.
    /// </summary>
    static PgSqlConnectionStringBuilder()
    { 
    }

    /// <summary>
    /// Chains with a null string, so a builder made this way holds only the field defaults.
    /// </summary>
    public PgSqlConnectionStringBuilder() : this((string)null)
    {
    }

    public PgSqlConnectionStringBuilder(string connectionString) : base()
    {
      // The inherited initializationCommand starts as "" before any keyword text is applied.
      initializationCommand = "";
      // Null and "" both skip parsing. Any other text is assigned to ConnectionString.
      if (connectionString != null)
      {
        if (connectionString != "")
          ConnectionString = connectionString;
      }
    }

    #region Methods

    public override void Clear()
    {
      // base.Clear handles the base-class state. The loop then resets each of the 52 fields by
      // casting indices 0 to 51 to Keywords, which relies on the enum and validKeywords lining up.
      base.Clear();
      for (int i = 0; i < PgSqlConnectionStringBuilder.validKeywords.Length; i++)
        Reset((Keywords)i);
    }

    /// <summary>
    /// Passes straight through to ResetPropertyDescriptors so that other code in the assembly can
    /// trigger it.
    /// </summary>
    internal void ClearPropertyDescriptors()
    {
       ResetPropertyDescriptors();
    }

    public override bool ContainsKey(string keyword)
    {
      Utils.CheckArgumentNull(keyword, "keyword");
      // Returns true for any known spelling, such as "pwd", whether or not a value has been set.
      // The answer depends only on the static alias table.
      return keywords.ContainsKey(keyword);
    }

    public override bool EquivalentTo(ConnectionStringBuilderBase connectionStringBuilder, bool loginOnly)
    {
      // Requires the exact type, so an instance of a subclass is never equivalent. A null argument
      // raises NullReferenceException at GetType.
      if (connectionStringBuilder.GetType() != typeof(PgSqlConnectionStringBuilder))
        return false;

      PgSqlConnectionStringBuilder connectionString =
        (PgSqlConnectionStringBuilder)connectionStringBuilder;

      if (loginOnly)
      {
        // Only the five login fields are compared. Password uses ordinal ==, Port is compared
        // numerically, and user, host and database go through Utils.StringEquals with true as the
        // third argument. For example, passwords "A" and "a" always differ.
        return (Password == connectionString.Password &&
                Utils.StringEquals(UserId, connectionString.UserId, true) &&
                Utils.StringEquals(Host, connectionString.Host, true) &&
                Port == connectionString.Port &&
                Utils.StringEquals(Database, connectionString.Database, true));
      }

      // Without loginOnly, the cast selects the one-argument
      // DbConnectionStringBuilder.EquivalentTo. That method compares the stored keyword/value
      // pairs rather than the typed fields.
      return base.EquivalentTo((System.Data.Common.DbConnectionStringBuilder)connectionStringBuilder);
    }


    /// <summary>
    /// Returns the current typed value for a member, so an option that was never set reports its
    /// default (Port gives 5432) rather than being absent. Enum options come back as enum values,
    /// not the strings that were passed to SetValue.
    /// </summary>
    private object GetAt(Keywords index)
    {
      switch (index)
      {
        case Keywords.UserId:
          return UserId;
        case Keywords.Password:
          return Password;
        case Keywords.Host:
          return Host;
        case Keywords.Database:
          return Database;
        case Keywords.Port:
          return Port;
        case Keywords.ConnectionTimeout:
          return ConnectionTimeout;
        case Keywords.DefaultCommandTimeout:
          return DefaultCommandTimeout;
        case Keywords.Charset:
          return Charset;
        case Keywords.Unicode:
          return Unicode;
        case Keywords.Protocol:
          return Protocol;
        case Keywords.Pooling:
          return Pooling;
        case Keywords.MinPoolSize:
          return MinPoolSize;
        case Keywords.MaxPoolSize:
          return MaxPoolSize;
        case Keywords.ConnectionLifetime:
          return ConnectionLifetime;
        case Keywords.Schema:
          return schema;
        case Keywords.PersistSecurityInfo:
          return PersistSecurityInfo;
        case Keywords.IntegratedSecurity:
          return IntegratedSecurity;
        case Keywords.SshHost:
          return sshHost;
        case Keywords.SshPort:
          return sshPort;
        case Keywords.SshUser:
          return sshUser;
        case Keywords.SshPassword:
          return sshPassword;
        case Keywords.SshCipherList:
          return sshCipherList;
        case Keywords.SshPrivateKey:
          return sshPrivateKey;
        case Keywords.SshPassphrase:
          return sshPassphrase;
        case Keywords.SshAuthenticationType:
          return sshAuthenticationType;
        case Keywords.SshHostKey:
          return sshHostKey;
        case Keywords.SshStrictHostKeyChecking:
          return sshStrictHostKeyChecking;
        case Keywords.SslMode:
          return SslMode;
        case Keywords.SslCipherList:
          return SslCipherList;
        case Keywords.SslCACert:
          return SslCACert;
        case Keywords.SslCert:
          return SslCert;
        case Keywords.SslKey:
          return SslKey;
        case Keywords.SslTlsProtocol:
          return SslTlsProtocol;
        case Keywords.SslOld:
          return sslOld;
        case Keywords.ProxyHost:
          return ProxyHost;
        case Keywords.ProxyPort:
          return ProxyPort;
        case Keywords.ProxyUser:
          return ProxyUser;
        case Keywords.ProxyPassword:
          return ProxyPassword;
        case Keywords.Enlist:
          return Enlist;
        case Keywords.TransactionScopeLocal:
          return TransactionScopeLocal;
        case Keywords.AllowDateTimeOffset:
          return AllowDateTimeOffset;
        case Keywords.KeepAlive:
          return KeepAlive;
        case Keywords.UnpreparedExecute:
          return UnpreparedExecute;
        case Keywords.IgnoreUnnamedParameters:
          return IgnoreUnnamedParameters;
        case Keywords.DefaultFetchAll:
          return DefaultFetchAll;
        case Keywords.ApplicationName:
          return ApplicationName;
        case Keywords.ValidateConnection:
          return ValidateConnection;
        case Keywords.InitializationCommand:
          // These two options have no property or field declared in this class, so their values
          // come from the inherited accessors.
          return  GetInitializationCommand();
        case Keywords.RunOnceCommand:
          return  GetRunOnceCommand();
        case Keywords.TransactionErrorBehavior:
          return TransactionErrorBehavior;
        case Keywords.JoinStatementNotices:
          return JoinStatementNotices;
        case Keywords.ForceIPv4:
          return ForceIPv4;
        default:
          throw new NotSupportedException(ResourceStrings.GetString("KeywordNotSupported",
            PgSqlConnectionStringBuilder.validKeywords[(int)index]));
      }
    }

    /// <summary>
    /// Copies the descriptor's attributes into an array, because ConnectionStringPropertyDescriptor
    /// takes its attributes as Attribute[].
    /// </summary>
    private Attribute[] GetAttributeArrayFromCollection(AttributeCollection collection)
    {
      var attributeArray = new Attribute[collection.Count];
      collection.CopyTo(attributeArray, 0);
      return attributeArray;
    }

    /// <summary>
    /// Resolves any spelling to its member through the case-insensitive table. An unknown spelling,
    /// such as "Hostname", throws NotSupportedException naming the keyword as given. The indexer
    /// uses this, so both reading and writing an unknown key throw.
    /// </summary>
    private Keywords GetIndex(string keyword)
    {
      Utils.CheckArgumentNull(keyword, "keyword");
      object index;
      if (Utils.TryGetValue(keywords, keyword, out index))
        return (Keywords)index;

      throw new NotSupportedException(ResourceStrings.GetString("KeywordNotSupported", keyword));
    }

    protected override void GetProperties(Hashtable propertyDescriptors)
    {
      // Passing true for noCustomTypeDesc reads the reflected properties directly, instead of
      // going back through this object's own type-descriptor handling.
      var properties = TypeDescriptor.GetProperties(this, true);
      foreach (PropertyDescriptor originalPropertyDescriptor in properties)
      {
        bool integratedSecurityProperty = false;
        bool isReadOnly = false;

        string displayName = originalPropertyDescriptor.DisplayName;
        // Only three display names get a replacement descriptor. "Integrated Security" keeps its
        // read-only flag and refreshes the grid when changed. "Password" and "User Id" are forced
        // writable. Every other property is skipped here and left to base.GetProperties.
        if ("Integrated Security" == displayName)
        {
          integratedSecurityProperty = true;
          isReadOnly = originalPropertyDescriptor.IsReadOnly;
        }
        else if (("Password" == displayName) || ("User Id" == displayName))
        {
          isReadOnly = false;
        }
        else
          continue;

        Attribute[] attributes = GetAttributeArrayFromCollection(originalPropertyDescriptor.Attributes);
        var descriptor2 = new ConnectionStringPropertyDescriptor(originalPropertyDescriptor.Name,
          originalPropertyDescriptor.ComponentType,
          originalPropertyDescriptor.PropertyType, isReadOnly, attributes);
        descriptor2.SetRefreshOnChange(integratedSecurityProperty);
        // The table is keyed by display name, such as "User Id", not by the property name UserId.
        propertyDescriptors[displayName] = descriptor2;
      }

      // Called only after the three replacements are in the table, so the base works on a table
      // that already holds them.
      base.GetProperties(propertyDescriptors);
    }

    public override bool Remove(string keyword)
    {
      Utils.CheckArgumentNull(keyword, "keyword");
      object index;
      // An unknown spelling returns false and changes nothing. A known one, even if it was never
      // set, removes the canonical name from the base, resets the field and returns true. For
      // example, Remove("pwd") removes "Password" and sets the password back to "".
      if (Utils.TryGetValue(keywords, keyword, out index))
      {
        base.Remove(PgSqlConnectionStringBuilder.validKeywords[(int)index]);
        Reset((Keywords)index);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Writes one member's default into its cached field without calling SetValue. Callers pair it
    /// with base.Remove or base.Clear for the stored pairs. Every value here mirrors the
    /// corresponding field initializer.
    /// </summary>
    private void Reset(Keywords index)
    {
      switch (index)
      {
        case Keywords.Pooling:
          pooling = true;
          break;
        case Keywords.MinPoolSize:
          minPoolSize = 0;
          break;
        case Keywords.MaxPoolSize:
          maxPoolSize = 100;
          break;
        case Keywords.ConnectionLifetime:
          connectionLifetime = 0;
          break;
        case Keywords.UserId:
          userId = "";
          break;
        case Keywords.Password:
          password = "";
          break;
        case Keywords.Host:
          host = "";
          break;
        case Keywords.Database:
          database = "";
          break;
        case Keywords.Port:
          port = 5432;
          break;
        case Keywords.ConnectionTimeout:
          connectionTimeout = 15;
          break;
        case Keywords.DefaultCommandTimeout:
          defaultCommandTimeout = 30;
          break;
        case Keywords.Charset:
          charset = "";
          break;
        case Keywords.Unicode:
          unicode = false;
          break;
        case Keywords.Protocol:
          protocol = ProtocolVersion.Undefined;
          break;
        case Keywords.PersistSecurityInfo:
          persistSecurityInfo = false;
          break;
        case Keywords.IntegratedSecurity:
          integratedSecurity = false;
          break;
        case Keywords.SshHost:
          sshHost = "";
          break;
        case Keywords.SshPort:
          sshPort = 22;
          break;
        case Keywords.SshUser:
          sshUser = "";
          break;
        case Keywords.SshPassword:
          sshPassword = "";
          break;
        case Keywords.SshCipherList:
          sshCipherList = "";
          break;
        case Keywords.SshPrivateKey:
          sshPrivateKey = "";
          break;
        case Keywords.SshPassphrase:
          sshPassphrase = "";
          break;
        case Keywords.SshAuthenticationType:
          sshAuthenticationType = SshAuthenticationType.Password;
          break;
        case Keywords.SshHostKey:
          sshHostKey = "";
          break;
        case Keywords.SshStrictHostKeyChecking:
          sshStrictHostKeyChecking = false;
          break;
        case Keywords.SslMode:
          sslMode = SslMode.Disable;
          break;
        case Keywords.SslCipherList:
          sslCipherList = "";
          break;
        case Keywords.SslCACert:
          sslCACert = "";
          break;
        case Keywords.SslCert:
          sslCert = "";
          break;
        case Keywords.SslKey:
          sslKey = "";
          break;
        case Keywords.SslTlsProtocol:
          sslTlsProtocol = "";
          break;
        case Keywords.SslOld:
          sslOld = false;
          break;
        case Keywords.ProxyHost:
          // Proxy values live in proxyOptions, so they are reset through its setters. Port 3128
          // matches the constructor argument used to create proxyOptions.
          proxyOptions.SetHost("");
          break;
        case Keywords.ProxyPort:
          proxyOptions.SetPort(3128);
          break;
        case Keywords.ProxyUser:
          proxyOptions.SetUser("");
          break;
        case Keywords.ProxyPassword:
          proxyOptions.SetPassword("");
          break;
        case Keywords.Enlist:
          enlist = true;
          break;
        case Keywords.TransactionScopeLocal:
          transactionScopeLocal = false;
          break;
        case Keywords.AllowDateTimeOffset:
          allowDateTimeOffset = false;
          break;
        case Keywords.Schema:
          schema = System.String.Empty;
          break;
        case Keywords.KeepAlive:
          keepAlive = 0;
          break;
        case Keywords.UnpreparedExecute:
          unpreparedExecute = false;
          break;
        case Keywords.IgnoreUnnamedParameters:
          ignoreUnnamedParameters = false;
          break;
        case Keywords.DefaultFetchAll:
          defaultFetchAll = true;
          break;
        case Keywords.ApplicationName:
          applicationName = "";
          break;
        case Keywords.ValidateConnection:
          validateConnection = false;
          break;
        case Keywords.InitializationCommand:
          // These two options have no field declared here and reset the inherited fields directly.
          initializationCommand = "";
          break;
        case Keywords.RunOnceCommand:
          runOnceCommand = "";
          break;
        case Keywords.TransactionErrorBehavior:
          transactionErrorBehavior = TransactionErrorBehavior.None;
          break;
        case Keywords.JoinStatementNotices:
          joinStatementNotices = true;
          break;
        case Keywords.ForceIPv4:
          forceIPv4 = false;
          break;
        default:
          throw new NotSupportedException(ResourceStrings.GetString("KeywordNotSupported",
            PgSqlConnectionStringBuilder.validKeywords[(int)index]));
      }
    }

    public override bool ShouldSerialize(string keyword)
    {
      Utils.CheckArgumentNull(keyword, "keyword");
      object index;
      // The alias is translated first, so ShouldSerialize("uid") asks the base about "User Id". An
      // unknown keyword yields false instead of throwing.
      return (Utils.TryGetValue(keywords, keyword, out index) && base.ShouldSerialize(
        PgSqlConnectionStringBuilder.validKeywords[(int)index]));
    }

    public override bool TryGetValue(string keyword, out object value)
    {
      object index;
      // Unlike the indexer, an unknown key returns false with a null value rather than throwing. A
      // known key returns true with its current or default value, even if that keyword was never
      // set.
      if (Utils.TryGetValue(keywords, keyword, out index))
      {
        value = GetAt((Keywords)index);
        return true;
      }
      value = null;
      return false;
    }

    internal static ProtocolVersion ConvertToProtocol(object value)
    {
      // An enum value passes through unchanged. Anything else is turned into invariant text and
      // lowered, so "Ver30" and "3" both give Ver30, while "4" throws ArgumentException.
      if (value is ProtocolVersion)
        return (ProtocolVersion) value;

      switch (Utils.ToLower(ValueConverter.ToInvariantString(value)))
      {
        case ("ver20"):
        case ("2"):
          return ProtocolVersion.Ver20;
        case ("ver30"):
        case ("3"):
          return ProtocolVersion.Ver30;
        case ("undefined"):
        case (""):
          return ProtocolVersion.Undefined;
        default:
          throw new ArgumentException(ResourceStrings.GetString("InvalidProtocol"));
      }
    }

    internal static String ProtocolToString(ProtocolVersion value)
    {
      switch (value)
      {
        case ProtocolVersion.Ver20:
          return "2";
        case ProtocolVersion.Ver30:
          return "3";
      }
      // Values outside the switch reach this test. Undefined yields "", and any other value, such
      // as an arbitrary integer cast to ProtocolVersion, throws ArgumentException.
      if (value == ProtocolVersion.Undefined)
      {
        return "";
      }
      throw new ArgumentException(ResourceStrings.GetString("InvalidProtocolValue"));
    }

    internal static TransactionErrorBehavior ConvertToTransactionErrorBehavior(object value)
    {
      if (value is TransactionErrorBehavior)
        return (TransactionErrorBehavior)value;
      // "None", "0" or "" gives None. "RollbackTransaction", "Rollback Transaction" or "1" gives
      // RollbackTransaction. Any other text throws an ArgumentException whose message includes the
      // rejected value.
      switch (Utils.ToLower(ValueConverter.ToInvariantString(value)))
      {
        case ("none"):
        case ("0"):
        case (""):
          return TransactionErrorBehavior.None;

        case ("rollbacktransaction"):
        case ("rollback transaction"):
        case ("1"):
          return TransactionErrorBehavior.RollbackTransaction;
        default:
          throw new ArgumentException(String.Format("Can not determine transaction error behavior: {0}.",
            ValueConverter.ToInvariantString(value)));
      }
    }

    internal static String TransactionErrorBehaviorToString(TransactionErrorBehavior value)
    {
      // None maps to "", which ConvertToTransactionErrorBehavior accepts back as None. Any value
      // other than the two members throws.
      switch (value)
      {
        case TransactionErrorBehavior.None:
          return "";
        case TransactionErrorBehavior.RollbackTransaction:
          return "RollbackTransaction";
      }
      throw new ArgumentException("Transaction error behavior is invalid.");
    }

    internal static SslMode ConvertToSslMode(object value)
    {
      if (value is SslMode)
        return (SslMode)value;

      // Text is lowered with ToLowerInvariant, so "REQUIRE" gives Require. Unlike
      // ConvertToProtocol, an empty string is not accepted and throws.
      switch (ValueConverter.ToInvariantString(value).ToLowerInvariant())
      {
        case "allow":
          return SslMode.Allow;
        case "disable":
          return SslMode.Disable;
        case "prefer":
          return SslMode.Prefer;
        case "require":
          return SslMode.Require;
        default:
          throw new ArgumentException(ResourceStrings.GetString("InvalidSslMode"));
      }
    }

    internal static String SslModeToString(SslMode value)
    {
      // Produces the capitalised names that ConvertToSslMode accepts back after lowering. Any
      // value other than the four members throws.
      switch (value)
      {
        case SslMode.Allow:
          return "Allow";
        case SslMode.Disable:
          return "Disable";
        case SslMode.Prefer:
          return "Prefer";
        case SslMode.Require:
          return "Require";
        default:
          throw new ArgumentException(ResourceStrings.GetString("InvalidSslModeValue"));
      }
    }

    internal static SshAuthenticationType ConvertToSshAuthenticationType(object value)
    {
      if (value is SshAuthenticationType)
        return (SshAuthenticationType)value;

      // Each name is accepted with or without its inner space, for example "Public Key" or
      // "PublicKey". Empty text or any other spelling throws ArgumentException.
      switch (Utils.ToLower(ValueConverter.ToInvariantString(value)))
      {
        case "password":
          return SshAuthenticationType.Password;
        case "public key":
        case "publickey":
          return SshAuthenticationType.PublicKey;
        case "keyboard interactive":
        case "keyboardinteractive":
          return SshAuthenticationType.KeyboardInteractive;
        default:
          throw new ArgumentException(ResourceStrings.GetString("InvalidSshAuthenticationType"));
      }
    }

    #endregion

    public override Object this[string keyword]
    {
      get
      {
        // Throws NotSupportedException for an unknown keyword. A known one returns the typed value
        // from GetAt, so this["port"] on a fresh builder returns the int 5432.
        Keywords index = GetIndex(keyword);
        return GetAt(index);
      }
      set
      {
        // A null value means removal: the switch is skipped and Remove resets the option. With an
        // unknown keyword, that null path returns quietly because Remove just returns false,
        // whereas a non-null value with an unknown keyword throws from GetIndex.
        if (value != null)
        {
          // Each case converts the raw value to the property's type and assigns it through the
          // property, so SetValue always receives the canonical name. For example, this["uid"] =
          // "bob" ends up as SetValue("User Id", "bob"). Exceptions from ValueConverter or the
          // conversion helpers reach the caller unchanged.
          switch (GetIndex(keyword))
          {
            case Keywords.Pooling:
              Pooling = ValueConverter.ToBoolean(value);
              return;
            case Keywords.MinPoolSize:
              MinPoolSize = ValueConverter.ToInt32(value);
              return;
            case Keywords.MaxPoolSize:
              MaxPoolSize = ValueConverter.ToInt32(value);
              return;
            case Keywords.ConnectionLifetime:
              ConnectionLifetime = ValueConverter.ToInt32(value);
              return;
            case Keywords.UserId:
              UserId = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.Password:
              Password = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.Host:
              Host = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.Database:
              Database = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.Port:
              Port = ValueConverter.ToInt32(value);
              return;
            case Keywords.ConnectionTimeout:
              ConnectionTimeout = ValueConverter.ToInt32(value);
              return;
            case Keywords.DefaultCommandTimeout:
              DefaultCommandTimeout = ValueConverter.ToInt32(value);
              return;
            case Keywords.Charset:
              Charset = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.Unicode:
              Unicode = ValueConverter.ToBoolean(value);
              return;
            case Keywords.Protocol:
              // Enum options go through the converters in this class, which accept either the enum
              // value itself or one of its text forms.
              Protocol = ConvertToProtocol(value);
              return;
            case Keywords.Schema:
              Schema = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.PersistSecurityInfo:
              PersistSecurityInfo = ValueConverter.ToBoolean(value);
              return;
            case Keywords.IntegratedSecurity:
              IntegratedSecurity = ValueConverter.ToBoolean(value);
              return;
            case Keywords.SshHost:
              SshHost = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.SshPort:
              SshPort = ValueConverter.ToInt32(value);
              return;
            case Keywords.SshUser:
              SshUser = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.SshPassword:
              SshPassword = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.SshCipherList:
              SshCipherList = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.SshPrivateKey:
              SshPrivateKey = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.SshPassphrase:
              SshPassphrase = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.SshAuthenticationType:
              SshAuthenticationType = ConvertToSshAuthenticationType(value);
              return;
            case Keywords.SshHostKey:
              SshHostKey = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.SshStrictHostKeyChecking:
              SshStrictHostKeyChecking = ValueConverter.ToBoolean(value);
              return;
            case Keywords.SslMode:
              SslMode = ConvertToSslMode(value);
              return;
            case Keywords.SslCipherList:
              SslCipherList = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.SslCACert:
              SslCACert = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.SslCert:
              SslCert = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.SslKey:
              SslKey = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.SslTlsProtocol:
              SslTlsProtocol = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.SslOld:
              SslOld = ValueConverter.ToBoolean(value);
              return;
            case Keywords.ProxyHost:
              ProxyHost = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.ProxyPort:
              ProxyPort = ValueConverter.ToInt32(value);
              return;
            case Keywords.ProxyUser:
              ProxyUser = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.ProxyPassword:
              ProxyPassword = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.Enlist:
              Enlist = ValueConverter.ToBoolean(value);
              return;
            case Keywords.TransactionScopeLocal:
              TransactionScopeLocal = ValueConverter.ToBoolean(value);
              return;
            case Keywords.AllowDateTimeOffset:
              AllowDateTimeOffset = ValueConverter.ToBoolean(value);
              return;
            case Keywords.KeepAlive:
              KeepAlive = ValueConverter.ToInt32(value);
              return;
            case Keywords.UnpreparedExecute:
              UnpreparedExecute = ValueConverter.ToBoolean(value);
              return;
            case Keywords.IgnoreUnnamedParameters:
              IgnoreUnnamedParameters = ValueConverter.ToBoolean(value);
              return;
            case Keywords.DefaultFetchAll:
              DefaultFetchAll = ValueConverter.ToBoolean(value);
              return;
            case Keywords.ApplicationName:
              ApplicationName = ValueConverter.ToInvariantString(value);
              return;
            case Keywords.ValidateConnection:
              ValidateConnection = ValueConverter.ToBoolean(value);
              return;
            case Keywords.InitializationCommand:
              // These two options have no property here, so the text goes to the inherited
              // setters.
              SetInitializationCommand(ValueConverter.ToInvariantString(value));
              return;
            case Keywords.RunOnceCommand:
              SetRunOnceCommand(ValueConverter.ToInvariantString(value));
              return;
            case Keywords.TransactionErrorBehavior:
              TransactionErrorBehavior = ConvertToTransactionErrorBehavior(value);
              return;
            case Keywords.JoinStatementNotices:
              JoinStatementNotices = ValueConverter.ToBoolean(value);
              return;
            case Keywords.ForceIPv4:
              ForceIPv4 = ValueConverter.ToBoolean(value);
              return;                     
            default:
              // Reached only if a Keywords member has no case above. A new member therefore needs
              // a case here as well as in GetAt and Reset.
              throw new NotSupportedException(ResourceStrings.GetString("KeywordNotSupported", keyword));
          }
        }
        Remove(keyword);
      }
    }

    /// <summary>
    /// Reports a fixed set of keys, since only the declared keywords can be stored.
    /// Browsable(false) keeps this flag out of a property grid.
    /// </summary>
    [Browsable(false)]
    public override bool IsFixedSize
    {
      get {
        return true;
      }
    }

    public override ICollection Keys
    {
      get
      {
        // Returns the static canonical-name array itself. It always lists all 52 keywords in enum
        // order, whether set or not, and never shows aliases.
        return PgSqlConnectionStringBuilder.validKeywords;
      }
    }

    public override ICollection Values
    {
      get
      {
        // A new array is built on each call, with position i holding GetAt((Keywords)i). It
        // therefore lines up with Keys entry by entry and includes defaults for options that were
        // never set.
        var values = new Object[PgSqlConnectionStringBuilder.validKeywords.Length];
        for (int i = 0; i < PgSqlConnectionStringBuilder.validKeywords.Length; i++)
        {
          values[i] = GetAt((Keywords)i);
        }
        return values;
      }
    }
  }
}
