/*
 * Immutable tally of five medal kinds; adding two tallies sums each kind separately, e.g. 1 gold
 * plus 2 gold gives 3 gold.
 */
namespace TORLAVAN.RCF { 
	public struct MedalCount {
		public readonly int Bronze;
		public readonly int Silver;
		public readonly int Gold;
		public readonly int Blue;
		public readonly int Green;

		public MedalCount(int bronze, int silver, int gold, int blue, int green) {
			Bronze = bronze;
			Silver = silver;
			Gold = gold;
			Blue = blue;
			Green = green;
		}

		public static MedalCount operator +(MedalCount countA, MedalCount countB){
			return new MedalCount(countA.Bronze + countB.Bronze, countA.Silver + countB.Silver, countA.Gold + countB.Gold, countA.Blue + countB.Blue, countA.Green + countB.Green);
		}
	}
}
