/*
 * Collects signal samples and then noise samples, raising a per-sample event on each add and a
 * state-change event once a list fills: CAP_NOISE at MaxCount signals, IDLE at MaxCount+200 noise
 * samples.
 */
using System;
using System.Collections.Generic;
namespace Utils
{
	internal class DataStore<T>
	{
		// 当测量状态发生改变时产生的事件
		public event ChangeMsStateHandler? MsStateChangged;
		// 当得到一个信号数据时产生的事件
		public event Action? getSig;
		// 当得到一个噪声数据时产生的事件
		public event Action? getNoise;
		private readonly List<T> sigs = new();
		private readonly List<T> nois = new();
		public int MaxCount { get; set; } = 500;

		public List<T> Sigs => sigs;
		// 由于取噪声数据有一个延时过程，因此取噪声数据时，去掉含有信号的数据
		public List<T> Nois => nois.GetRange(200, nois.Count - 200);


		public void Clear()
		{
			sigs.Clear();
			nois.Clear();
		}

		public void AddSig(T data)
		{
			sigs.Add(data);
			getSig?.Invoke();
			// Because the check is >=, every add past the limit raises the event again.
			if (sigs.Count >= MaxCount)
			{
				MsStateChangged?.Invoke(MeasureState.CAP_NOISE);
			}
		}

		public void AddNoise(T data)
		{
			nois.Add(data);
			getNoise?.Invoke();

			if (nois.Count >= MaxCount + 200)
			{
				MsStateChangged?.Invoke(MeasureState.IDLE);
			}
		}
	}
}
