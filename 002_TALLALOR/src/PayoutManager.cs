/*
 * Holds named paytables. Each PayoutData has one SymbolPayouts per symbol of the sibling
 * SymbolManager, and each pays list has MaxInstances entries, where pays[n-1] is the pay for n
 * matching symbols. UpdatePays and the MaxInstances setter resize these lists in place, padding
 * with 0 and trimming from the end. On Start, UpdateFromServer copies the static server_payouts
 * into a paytable named Online and makes it active.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class SymbolPayouts {
    public List<float> pays;
}
	
[System.Serializable]
public class PayoutData {
    public string name;
    public List<SymbolPayouts> symbols;
}

[RequireComponent(typeof(SymbolManager))]
public class PayoutManager : MonoBehaviour {
    
    [SerializeField] private SymbolManager symbols;

	[SerializeField] private List<PayoutData> payouts = new List<PayoutData>();

    [SerializeField] private int _count;

    public bool hasPayouts = true;

    public static PMNetworkGame.PaytableContent server_payouts = null;

    public int activePayout = 0;

    public void Awake() {
        symbols = GetComponent<SymbolManager>();
    }

    public void Start(){

        UpdateFromServer();

    }

    /// <summary>
    /// Unity's editor Reset message; it empties the paytables but leaves MaxInstances unchanged.
    /// </summary>
    public void Reset() {
        payouts = new List<PayoutData>();
    }

    public void UpdateFromServer()
    {

        if (server_payouts == null || !hasPayouts)
            return;

        symbols = GetComponent<SymbolManager>();

        int onlineIndex = -1;
        for (int i = 0; i < payouts.Count; i++)
        {
            if (payouts[i].name == "Online")
            {
                onlineIndex = i;
                break;
            }
        }
        // Without an Online paytable, one is created, zero-filled to the current symbol and
        // instance counts.
        if (onlineIndex < 0)
        {
            AddPayoutConfig("Online");
            onlineIndex = payouts.Count - 1;
        }
        activePayout = onlineIndex;

        foreach (KeyValuePair<string, string> kvp in server_payouts)
        {
            int symbolID = symbols.GetSymbolID(kvp.Key);
            // Server symbols unknown to SymbolManager, or beyond the paytable's rows, are skipped.
            if (symbolID < 0 || symbolID >= payouts[onlineIndex].symbols.Count)
            {
                continue;
            }

            var values = server_payouts[kvp.Key].Split(',');

            // When the server sends fewer values than slots, the last one repeats: "0,0,5" into
            // five slots gives 0, 0, 5, 5, 5. The invariant culture makes the dot the decimal
            // separator.
            float lastPay = 0;
            for (int i = 0; i < payouts[onlineIndex].symbols[symbolID].pays.Count; i++)
            {
                if (i < values.Length)
                    lastPay = float.Parse(values[i], System.Globalization.CultureInfo.InvariantCulture);
                payouts[onlineIndex].symbols[symbolID].pays[i] = lastPay;
            }

        }

    }

    /// <summary>
    /// Matches each paytable's number of symbol rows to SymbolManager.SymbolCount. New rows get
    /// MaxInstances zeros, but existing rows keep their pays length.
    /// </summary>
    public void UpdatePays() {
        symbols = GetComponent<SymbolManager>();

        if (payouts == null)
        {
            payouts = new List<PayoutData>();
        }

        foreach(PayoutData pd in payouts) {
            if (pd.symbols.Count == symbols.SymbolCount)
            {
                continue;
            }
            if(pd.symbols.Count < symbols.SymbolCount) {
                while(pd.symbols.Count < symbols.SymbolCount) {
                    SymbolPayouts nsd = new SymbolPayouts();
                    nsd.pays = new List<float>();
                    for(int i=0;i<MaxInstances;i++) {
                        nsd.pays.Add(0);
                    }
                    pd.symbols.Add(nsd);
                }
            } else {
                while(pd.symbols.Count > symbols.SymbolCount) {
                    pd.symbols.RemoveAt(pd.symbols.Count-1);
                }
            }
        }
    }

    /// <summary>
    /// Every pays list in every paytable is padded with 0 or trimmed from the end before the value
    /// is stored. Going from 5 to 3 drops the pays for counts 4 and 5.
    /// </summary>
    public int MaxInstances { get { return _count; } set {
        if(_count == value) return;
        if(_count < value) {
            foreach(PayoutData pd in payouts) {
                foreach(SymbolPayouts pd2 in pd.symbols) {
                    while(pd2.pays.Count < value) {
                        pd2.pays.Add(0f);
                    }
                }
            }
        } else {
            foreach(PayoutData pd in payouts) {
                foreach(SymbolPayouts pd2 in pd.symbols) {
                    while(pd2.pays.Count > value) {
                        pd2.pays.RemoveAt(pd2.pays.Count-1);
                    }
                }
            }
        }

        _count = value;
    } }

    public void AddPayoutConfig(string name) {
        PayoutData np = new PayoutData();
        np.name = name;
        np.symbols = new List<SymbolPayouts>();

        symbols = GetComponent<SymbolManager>();

        for(int i=0;i<symbols.SymbolCount;i++) {
            SymbolPayouts ns = new SymbolPayouts();
            ns.pays = new List<float>();
            for(int k=0;k<MaxInstances;k++) {
                ns.pays.Add(0f);
            }
            np.symbols.Add(ns);
        }

        payouts.Add(np);

    }

    public void RemovePayoutConfig(int id) {
        if(id >= payouts.Count) return;
        payouts.RemoveAt(id);
    }

    /// <summary>
    /// Copies SymbolCount rows of MaxInstances pays each, so the source must have at least that
    /// many; the copy keeps the same name.
    /// </summary>
    public void DuplicateConfig(int id) {
        if(id >= payouts.Count) return;
        PayoutData np = new PayoutData();
        np.name = payouts[id].name;
        np.symbols = new List<SymbolPayouts>();
        
        symbols = GetComponent<SymbolManager>();
        
        for(int i=0;i<symbols.SymbolCount;i++) {
            SymbolPayouts ns = new SymbolPayouts();
            ns.pays = new List<float>();
            for(int k=0;k<MaxInstances;k++) {
                ns.pays.Add(payouts[id].symbols[i].pays[k]);
            }
            np.symbols.Add(ns);
        }
        
        payouts.Add(np);
    }

    public string GetConfigName(int id) {

        if(id >= payouts.Count) return string.Empty;
        return payouts[id].name;

    }

    public void SetConfigName(int id, string name) {

        if(id >= payouts.Count) return;
        payouts[id].name = name;

    }

    public int GetConfigCount() {
        return payouts.Count;
    }

    /// <summary>
    /// GetPayout(0, 2, 3) reads pays[2] of symbol 2 in paytable 0. A count of 0 or less gives 0
    /// silently, out-of-range ids or counts log a warning and give 0, and negative ids throw.
    /// </summary>
    public float GetPayout(int configID, int symbolID, int count) {

        if (count <= 0)
        {
            return 0f;
        }

        if (configID >= payouts.Count) {
            Debug.LogWarning("configID out of range: " + configID);
            return 0f;
        }
        if (symbolID >= payouts[configID].symbols.Count) {
            Debug.LogWarning("symbolID out of range: " + symbolID);
            return 0f;
        }
        if (count > payouts[configID].symbols[symbolID].pays.Count) {
            Debug.LogWarning("count out of range: " + count);
            return 0f;
        }
        return payouts[configID].symbols[symbolID].pays[count-1];
    }
		
    /// <summary>
    /// Uses the same count-1 indexing as GetPayout, but without range checks.
    /// </summary>
    public void SetPayout(int configID, int symbolID, int count, float value) {
        payouts[configID].symbols[symbolID].pays[count-1] = value;
    }

    /// <summary>
    /// Fetches the SymbolManager if the cached reference is missing.
    /// </summary>
    public SymbolManager GetSymbols() {
        if(!symbols) symbols = GetComponent<SymbolManager>();
        return symbols;
    }

}
