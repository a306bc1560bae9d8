using System;
using System.ComponentModel;
using Devart.Common;
using Devart.Common.Entity;
using Devart.Data.PostgreSql;
using Xunit;

public class LibraryTests
{
	[Fact]
	public void ConnectionStringGivesPropertiesAndBack()
	{
		var builder = new PgSqlConnectionStringBuilder("server=db1;UID=me;pwd=secret;PORT=5433;pooling=no;sslmode=Require;Initialization Command=set x");
		Assert.Equal("db1", builder.Host);
		Assert.Equal("me", builder.UserId);
		Assert.Equal("secret", builder.Password);
		Assert.Equal(5433, builder.Port);
		Assert.False(builder.Pooling);
		Assert.Equal(SslMode.Require, builder.SslMode);
		Assert.Equal("set x", builder["initializationcommand"]);
		builder.Database = "edtest";
		builder.Protocol = ProtocolVersion.Ver30;
		var copy = new PgSqlConnectionStringBuilder(builder.ConnectionString);
		Assert.Equal("edtest", copy.Database);
		Assert.Equal(ProtocolVersion.Ver30, copy.Protocol);
		Assert.Equal(5433, copy.Port);
		Assert.True(copy.Remove("Port"));
		Assert.Equal(5432, copy.Port);
		Assert.DoesNotContain("Port", copy.ConnectionString);
		copy.Clear();
		Assert.Equal("", copy.Host);
		Assert.True(copy.Pooling);
		Assert.Equal(SslMode.Disable, copy.SslMode);
		Assert.Equal("", copy.ConnectionString);
	}

	[Theory]
	[InlineData("Data Source=h", "Host", "h")]
	[InlineData("extuid=u", "User Id", "u")]
	[InlineData("schema=s", "Initial Schema", "s")]
	[InlineData("connect timeout=7", "Connection Timeout", "7")]
	[InlineData("SSL Mode=prefer", "SSLMode", "Prefer")]
	[InlineData("Protocol=ver20", "Protocol", "Ver20")]
	[InlineData("SSH Authentication Type=public key", "SSH Authentication Type", "PublicKey")]
	[InlineData("Transaction Error Behavior=rollback transaction", "TransactionErrorBehavior", "RollbackTransaction")]
	[InlineData("Default Fetch All=false", "DefaultFetchAll", "False")]
	[InlineData("SSH StrictHostKeyChecking=YES", "SSH Strict Host Key Checking", "True")]
	[InlineData("Run Once Command=select 1", "RunOnceCommand", "select 1")]
	public void KeywordAliasesAndConverters(string connectionString, string keyword, string expected)
	{
		Assert.Equal(expected, new PgSqlConnectionStringBuilder(connectionString)[keyword].ToString());
	}

	[Theory]
	[InlineData("Foo=1", typeof(NotSupportedException), "KeywordNotSupported")]
	[InlineData("Port=abc", typeof(ArgumentException), "InvalidIntegerValue")]
	[InlineData("Pooling=maybe", typeof(ArgumentException), "InvalidBooleanValue")]
	[InlineData("SSLMode=sometimes", typeof(ArgumentException), "InvalidSslMode")]
	[InlineData("Protocol=4", typeof(ArgumentException), "InvalidProtocol")]
	[InlineData("SSH Authentication Type=x", typeof(ArgumentException), "InvalidSshAuthenticationType")]
	public void BadKeywordOrValueThrows(string connectionString, Type exceptionType, string messageKey)
	{
		var builder = new PgSqlConnectionStringBuilder("Host=kept");
		Exception error = Assert.Throws(exceptionType, () => builder.ConnectionString = connectionString);
		Assert.StartsWith(messageKey, error.Message);
	}

	[Fact]
	public void EquivalentToComparesLoginOnlyWhenAsked()
	{
		var a = new PgSqlConnectionStringBuilder("Host=h;User Id=me;Password=p;Database=d;Pooling=false");
		var b = new PgSqlConnectionStringBuilder("host=H;user id=ME;password=p;database=D");
		Assert.True(a.EquivalentTo(b, true));
		Assert.False(a.EquivalentTo(b, false));
		b.Password = "P";
		Assert.False(a.EquivalentTo(b, true));
	}

	[Fact]
	public void PropertyDescriptorsForLogin()
	{
		var builder = new PgSqlConnectionStringBuilder();
		PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(builder);
		PropertyDescriptor integrated = properties.Find("IntegratedSecurity", false);
		Assert.IsType<ConnectionStringPropertyDescriptor>(integrated);
		Assert.IsType<ConnectionStringPropertyDescriptor>(properties.Find("UserId", false));
		Assert.False(properties.Find("Password", false).IsReadOnly);
		integrated.SetValue(builder, true);
		Assert.True(builder.IntegratedSecurity);
		Assert.NotSame(properties, TypeDescriptor.GetProperties(builder));
		properties = TypeDescriptor.GetProperties(builder);
		properties.Find("UserId", false).SetValue(builder, "me");
		Assert.Same(properties, TypeDescriptor.GetProperties(builder));
		Assert.Equal("me", properties.Find("UserId", false).GetValue(builder));
	}

	class Visitor : EntityVisitor
	{
		public NameCatalog Visited;
		public override void Visit(NameCatalog catalog) => Visited = catalog;
	}

	[Fact]
	public void NameCatalogKeepsNamesAndGridAndAcceptsVisitor()
	{
#pragma warning disable CS0618
		NameCatalog catalog = NameCatalog.Create();
#pragma warning restore CS0618
		catalog.SetColumnNames(new[] { "id", "name" });
		catalog.SetColumnGrid(new[,] { { "1", "a" } });
		var visitor = new Visitor();
		catalog.Accept(visitor);
		Assert.Same(catalog, visitor.Visited);
		Assert.Equal(new[] { "id", "name" }, visitor.Visited.GetColumnNames());
		Assert.Equal("a", visitor.Visited.GetColumnGrid()[0, 1]);
	}
}
