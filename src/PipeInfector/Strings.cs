namespace Mivalix.PipeInfector {
	public static class Strings {

		/// <summary>
		/// One infector name per area.
		/// </summary>
		public static string[] infectorNames = new string[] { "SLIME", "SPORE", "MOLD", "GERM", "BLIGHT" };
	}
}
