/*
 * Keeps the list of payline configurations and the index of the active one. UpdateFromServer
 * rebuilds the active configuration from PMNetwork.server_paylines, and ClearWins resets win state
 * on it. CurrentConfig indexes directly, so it throws when the list is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PayoutManager))]
public class PaylineManager : MonoBehaviour {
	

	[SerializeField] private List<PaylineConfig> configs = new List<PaylineConfig>();

	public int activeConfig = 0;

	public void AddPaylineConfig(string name) {
		PaylineConfig np = new PaylineConfig();
		np.name = name;
		np.ReelCount = GetComponent<Reelset>().ReelsCount;
		configs.Add(np);
	}

	public void RemovePaylineConfig(int id) {
		if(id >= configs.Count) return;
		configs.RemoveAt(id);
		// Clamps the active index into range. With three configs and active 2, removing one leaves
		// active at 1; an empty list gives 0.
		activeConfig = Mathf.Max(0, Mathf.Min(activeConfig, configs.Count - 1));
	}

	public PaylineConfig GetPaylineConfig(int id) {
		if(id >= configs.Count) return null;
		return configs[id];
	}
	
	public PaylineConfig CurrentConfig { get {
		return configs[activeConfig];} }


	public void UpdateFromServer(){
		if (PMNetwork.server_paylines == null)
			return;
		if (!configs[activeConfig].fromServer)
			return;
		configs[activeConfig].ClearPaylines();
		// Resizing after the clear makes fresh lines, each filled with 1 and colored, before the
		// server values are copied in.
		configs[activeConfig].PaylineCount = PMNetwork.server_paylines.Count;
		int i = 0;
			
		foreach (KeyValuePair<string, PMNetwork.PaylineData> kvp in PMNetwork.server_paylines)
		{
			var localPayline = configs[activeConfig].GetPaylineData(i);
			if (localPayline != null) 
			{
				var values = kvp.Value.value.Split(',');
				for (int k = 0; k < values.Length && k<localPayline.elements.Count; k++)
				{
					// Server positions are stored plus one, so "0,2,1" becomes 1, 3, 2. Extra
					// reels keep 1, and extra values are ignored.
					localPayline.elements[k] = int.Parse(values[k]) + 1;
				}
				if (configs[activeConfig].fromServerColors.Count>0)
				localPayline.color = configs[activeConfig].fromServerColors[i%configs[activeConfig].fromServerColors.Count];
				localPayline.Enabled = true;
			}
			i++;
		}
	}

	public void DuplicateConfig(int id) {
		if(id >= configs.Count) return;
		PaylineConfig nc = new PaylineConfig();
		
		PaylineConfig c = configs[id];
		nc.name = c.name;
		// ReelCount must come before PaylineCount so new lines get the right length. Dynamic must
		// come before it too, since turning Dynamic on clears the lines.
		nc.ReelCount = c.ReelCount;
		nc.Dynamic = c.Dynamic;
		nc.PaylineCount = c.PaylineCount;
		
		for(int i=0;i<c.PaylineCount;i++) {
			PaylineData pd = c.GetPaylineData(i);
			PaylineData np = nc.GetPaylineData(i);
			np.order = pd.order;
			for(int k=0;k<pd.elements.Count;k++) {
				np.elements[k] = pd.elements[k];
			}
		}
		
		configs.Add(nc);
	}

	public int ConfigCount { get { return configs.Count; } }

	public void ClearWins() {
		if(configs.Count == 0) return;
		for(int i = 0; i < CurrentConfig.PaylineCount; i++) {
			PaylineData data = CurrentConfig.GetPaylineData(i);
			data.Active = false;
			data.PayAmount = 0;
		}
	}
}
