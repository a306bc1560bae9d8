namespace Devart.Security.Ssh
{
	internal interface IAuthCredentials
	{
		string a { get; set; }

		string b { get; set; }

		string g { get; set; }
	}
}
