/*
 * Plain class with only an empty constructor and no state.
 */
using UnityEngine;
using TORLAVAN.Content;

namespace TORLAVAN.Model
{
	public class RewardProxy
	{
		public RewardProxy()
		{

		}
	}
}
