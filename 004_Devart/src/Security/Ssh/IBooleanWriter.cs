namespace Devart.Security.Ssh
{
	internal interface IBooleanWriter
	{
		void a(bool value);
	}
}
