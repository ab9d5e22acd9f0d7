/*
 * Two RandomProvider dice sources: one rolls standard 1–6 faces, the other draws from six
 * caller-supplied faces.
 */
using System;
using UnityEngine;

namespace Norvenex.GameLogic
{
	public class SimpleRandomProvider : RandomProvider
	{
		private System.Random random = new System.Random();

		public int[] getTwoDie()
		{
			// Next's upper bound is exclusive, so each die is 1 to 6.
			return new int[]{random.Next(1, 7), random.Next(1, 7)};
		}

		public int[] getOneDie()
		{
			return new int[]{random.Next(1, 7)};
		}

		public int[] getRandomRange()
		{
			int[] range = new int[6];
			for(var i = 0; i < 6; i++)
			{
				range[i] = i + 1;
			}
			return range;
		}
	}

	public class SimpleInRangeRandomProvider : RandomProvider
	{
		private System.Random random = new System.Random();
		/// <summary>
		/// Must hold at least six entries before rolling; only indexes 0–5 are drawn, and repeated
		/// values weight that face.
		/// </summary>
		public int[] rr;

		public int[] getTwoDie()
		{
			return new int[]{rr[random.Next(0, 6)], rr[random.Next(0, 6)]};
		}

		public int[] getOneDie()
		{
			return new int[]{rr[random.Next(0, 6)]};
		}

		public int[] getRandomRange()
		{
			return rr;
		}
	}

}
