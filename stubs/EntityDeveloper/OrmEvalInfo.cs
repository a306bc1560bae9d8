// Stand-in for the product's licensing, which is not rebuilt: it always refuses. The status is
// not 0 and its low 16 bits are 0, so CommandBase.CheckTrialStatus reports the trial as finished.
namespace EntityDeveloper
{
	class OrmEvalInfo
	{
		public OrmEvalInfo(string ormSuffix)
		{
			OrmSuffix = ormSuffix;
		}

		public int LaysenseStatus
		{
			get { return 0x10000; }
		}

		public string OrmSuffix { get; private set; }
	}
}
