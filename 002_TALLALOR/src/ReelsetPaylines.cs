using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Extended version of the standard reelset
/// which allows you to define paylines, with animations
/// </summary>
public class ReelsetPaylines : ReelsetFallingSymbols
{
  /// <summary>
  /// Shared by every reelset instance, keyed by the hash of an animation sound. Each sound plays
  /// only once until ResetAnimationSounds clears the map, even across several paylines and
  /// scatters.
  /// </summary>
  protected static Dictionary<int, bool> alreadyAnimated = new Dictionary<int, bool>();

  //inspector
  public bool drawWildAndScatterBox = true; // Determines whether to draw the box for wild and scatter symbols
  public bool drawPaylineLines = true;
  public Material paylineBox; // material used for the box
  public Material paylineLine; // material used for the payline line
  public GameObject paylinesContainer; // parent container for side paylines
  public bool drawPayLineNoBox; // draw no payline boxes for this reelset (only draws lines)
  public List<float> paylineLineBias;
  public float paylineLineFrame;
  public float paylineAnimDirection;
  public bool useRandomPaylineColor; // Set random colour for dynamic paylines (for in game testing)
  public float paylineLineHeight = 0.03f;

  //internal
  protected List<ReelsetTypes.PaylineBox> paylineBoxes = new List<ReelsetTypes.PaylineBox>(); // cached boxes, for optimization
  protected List<ReelsetTypes.PaylineLine> paylineLines = new List<ReelsetTypes.PaylineLine>(); // cached payline lines, for optimization
  private Dictionary<string, Mesh> paylineCache = new Dictionary<string, Mesh>();
  public PMNetworkGame.SSMatchDataSet currentPaylineMatches;

  public override void OnDestroy() {
    foreach (var box in paylineBoxes)
      materialPool.Release(box.material);
    foreach (var line in paylineLines)
      materialPool.Release(line.material);
    base.OnDestroy();
  }

  //
  public void ResetAnimationSounds() {
    alreadyAnimated.Clear();
  }

  // Checks if the two values are equal
  // (so that it can be overridden)
  private bool IsEqual(int symbolA, int symbolB) {
    return symbolA == symbolB;
  }

  // Walks along the payline, returning a map
  // of the symbols that were found and how many
  // times they appear uninterrupted±
  // (optionally returning the slots of found items via the
  // item output parameter)
  private Dictionary<int, int> BuildPaylineInstances(PaylineData payline, PaylineOrder order, List<int> items = null, Func<float, bool> updateMultiplier = null) {
    Dictionary<int, int> instances = new Dictionary<int, int>();

    int selected = -1;
    int wildcardCount = 0;
    for (int i = 0; i < payline.elements.Count; ++i) {
      // When walking right to left, k is the reel index, and the payline's row on reel k is
      // elements[k].
      int k = (order == PaylineOrder.Payline_LeftToRight) ? i : (ReelsCount - i - 1);
      ReelsetTypes.ReelData reel = reels[k];
      int j = reel.TargetToReel(payline.elements[k] - 1);
      ReelsetTypes.ReelSymbol symbol = reel.symbols[j];
      SymbolData symbolData = symbols.GetSymbolData(symbol.symbolID);
      // The run stops at the first non-wild symbol that differs from the selected one. A scatter
      // stops it even before any symbol has been selected, so a scatter on the first reel yields
      // an empty map.
      if (!IsEqual(symbol.symbolID, selected) && !symbolData.wildcard && (selected >= 0 || symbolData.scatter)) {
        //instance was interrupted. verify validity and then return values set
        break;
      }
      if (items != null) {
        items.Add(j);
      }
      // Update the multiplier
      if (updateMultiplier != null) {
        updateMultiplier(symbolData.multiplier);
      }
      //add to  map
      if (selected < 0 || IsEqual(symbol.symbolID, selected)) {
        if (instances.ContainsKey(symbol.symbolID))
          instances[symbol.symbolID]++;
        else
          instances[symbol.symbolID] = 1;
      }
      if (!symbolData.wildcard) {
        if (selected < 0) {
          selected = symbol.symbolID;
          // Leading wilds were recorded under their own IDs while nothing was selected. These
          // entries are dropped here and only the first real symbol is kept; wildcardCount re-adds
          // their number afterwards.
          instances.Clear(); // mega hack for detecting two or more symbol combinations
          instances[selected] = 1; // ensure it's set to 1
        }
      } else { //it's a wildcard, do not process further
        ++wildcardCount;
      }
    }
    // The selected symbol's count never included the wilds, because wilds do not increment it.
    // Adding wildcardCount afterwards makes every wild on the run count toward it, whether it came
    // before or after.
    if (wildcardCount > 0) { // found extra wildcards in this instance
      List<int> keys = new List<int>(instances.Keys);
      if (selected < 0) { //only wildcards, fill instance
        foreach (int key in keys)
          instances[key] = wildcardCount;
      } else { //add wildcards to selected symbol
        foreach (int key in keys)
          instances[key] += wildcardCount;
      }
    }
    return instances;
  }

  // Calculates the payout for payline, taking into account
  // event handler callbacks as well
  private float CalculatePaylinePayout(Dictionary<int, int> instances, ref int selected) {
    float pays = 0.0f;
    foreach (int i in instances.Keys) {
      float pay_ = payouts.GetPayout(payouts.activePayout, i, instances[i]);
      //invoke any callbacks and create list of active game objects
      foreach (var handler in handlers) {
        if (handler.gameObject.activeInHierarchy) {
          handler.SymbolPaylineCallback(this, i, instances[i], ref pay_);
          handler.SymbolFeatureCallback(this, i, instances[i], ref pay_);
        }
      }
      if (pay_ > pays) {
        pays = pay_;
        selected = i;
      }
    }
    return pays;
  }

  /// <summary>
  /// Counts each scatter across all visible slots of every reel, ignoring paylines. The result is
  /// stored in SymbolData.pays, and AnimateWinningScatters later reads it. The handlers' return
  /// values are collected into listenerOverride but do not change the result.
  /// </summary>
  private void CalculateScatterPayout() {
    // Calculated scatter payouts
    for (int i = 0; i < symbols.SymbolCount; ++i) { // go through all the symbols
      SymbolData symbol = symbols.GetSymbolData(i);
      if (!symbol.scatter)
        continue;
      int count = 0;
      foreach (ReelsetTypes.ReelData reel in reels) { // go through all the reels
        for (int ii = 0; ii < reel.visibleSymbols; ++ii) { // go through all the symbol instances
          if (reel.symbols[reel.TargetToReel(ii)].symbolID == i)
            ++count;
        }
      }
      bool listenerOverride = false;
      float pays_ = payouts.GetPayout(payouts.activePayout, i, count);
      foreach (ReelsetEventHandler handler in handlers) {
        if (handler.gameObject.activeInHierarchy) {
          listenerOverride |= handler.SymbolFeatureCallback(this, i, count, ref pays_);
          listenerOverride |= handler.SymbolPaylineCallback(this, i, count, ref pays_);
        }
      }
      symbol.pays = pays_;
    }
  }

  // Take the config as a parameter and modify it so that you can use it for all paylines
  public void BuildPaylines(PaylineConfig config, int ID, int symbolID) {
    PaylineData payline = config.GetPaylineData(ID);
    int n = payline.elements.Count;
    if (n >= ReelsCount) // all possible paylines have been exhausted
      return;

    // copy existing values to make new payline from
    List<int> elements = new List<int>();
    foreach (int element in payline.elements) {
      elements.Add(element);
    }

    bool addedPayline = false;

    // check if the symbol is one of the ones we are looking for 
    ReelsetTypes.ReelData reel = reels[n];
    for (int i = 0; i < reel.visibleSymbols; ++i) {
      int symbolID_ = reel.symbols[reel.TargetToReel(i)].symbolID;
      SymbolData symbolData = symbols.GetSymbolData(symbolID_);
      if (symbolData.scatter)
        continue;
      if ((symbolID_ == symbolID || symbolID == -1 || symbolData.wildcard)) { // you found a symbol you are looking for - build a new payline
        int newPaylineID = ID;

        // The first match extends the current payline in place. Every further match clones the
        // prefix saved in elements into a new payline appended to the config. A prefix with three
        // matches on the next reel thus branches into three paylines.
        if (addedPayline) { // the payline has already been built even for this payline (special case to handle axis building for dynamic paylines)

          newPaylineID = config.PaylineCount;
          config.PaylineCount++;
          payline = config.GetPaylineData(newPaylineID);
          payline.elements.Clear();

          foreach (int element in elements) {
            payline.elements.Add(element);
          }

          // set new payline color
          if (config.fromServerColors != null && config.fromServerColors.Count > 0) {
            int selected = UnityEngine.Random.Range(0, config.fromServerColors.Count);
            payline.color = config.fromServerColors[selected] * paylineLine.color;
          } else if (!PMNetwork.Instance.online && useRandomPaylineColor) {
            payline.color = new Color(UnityEngine.Random.Range(0.2f, 1f), UnityEngine.Random.Range(0.2f, 1f), UnityEngine.Random.Range(0.2f, 1f)) * paylineLine.color;
          }
        }

        payline.elements.Add(i);
        // A wild keeps the symbol being searched for, so the branch still requires that symbol on
        // later reels. A real symbol fixes the branch to that symbol, which matters when symbolID
        // was -1.
        BuildPaylines(config, newPaylineID, symbolData.wildcard ? symbolID : symbolID_); // repeat building paylines for this payline

        addedPayline = true;
      }
    }

  }

  /// <summary>
  /// Starts one payline per non-scatter slot on the first reel and grows each one through
  /// BuildPaylines. A wild in the first column searches with -1, so it can pair with any symbol on
  /// the next reel.
  /// </summary>
  private void BuildDynamicPaylines(PaylineConfig config) {
    // 2. build all paylines from the current reelset
    config.ClearPaylines();
    ReelsetTypes.ReelData reel = reels[0];
    for (int i = 0; i < reel.visibleSymbols; ++i) { // build payline for each symbol in the first column
      int symbolID = reel.symbols[reel.TargetToReel(i)].symbolID;
      if (symbols.GetSymbolData(symbolID).scatter)
        continue;
      int newPaylineID = config.PaylineCount;
      config.PaylineCount++;
      PaylineData payline = config.GetPaylineData(newPaylineID);
      payline.elements.Clear();
      payline.elements.Add(i);
      payline.Enabled = true;

      // set new payline color
      if (config.fromServerColors != null && config.fromServerColors.Count > 0) {
        int selected = UnityEngine.Random.Range(0, config.fromServerColors.Count);
        payline.color = config.fromServerColors[selected] * paylineLine.color;
      } else if (!PMNetwork.Instance.online && useRandomPaylineColor) {
        payline.color = new Color(UnityEngine.Random.Range(0.2f, 1f), UnityEngine.Random.Range(0.2f, 1f), UnityEngine.Random.Range(0.2f, 1f)) * paylineLine.color;
      }

      SymbolData symbolData = symbols.GetSymbolData(symbolID);
      BuildPaylines(config, newPaylineID, symbolData.wildcard ? -1 : symbolID); // look for symbols matching this instance
    }

    //match the indexes to those of a payline config
    for (int paylineID = 0; paylineID < config.PaylineCount; paylineID++) {
      PaylineData payline = config.GetPaylineData(paylineID);
      for (int j = 0; j < payline.elements.Count; ++j) {
        payline.elements[j] += 1;
      }
    }
  }

  // Iterates through all the paylines, setting the payline
  // elements to valid, and checking graphics of the hud
  public void CheckValidPaylines() {

    PaylineConfig config = paylines.CurrentConfig;
    if (config == null) {
      Debug.LogWarning("Null payline config");
      return;
    }
    if (config.ReelCount != ReelsCount) {
      Debug.LogWarning("Payline config doesn't match reelset");
      return;
    }

    // Dynamic paylines
    if (config.Dynamic)
      BuildDynamicPaylines(config); 

    // Disable any active lights in HUD using a payline 
    foreach (ReelsetTypes.ReelData reel in reels) {
      for (int j = 0; j < reel.Height; j++)
        reel.symbols[j].validPaylines.Clear();
    }

    //go through our known paylines and sum the payouts
    for (int paylineID = 0; paylineID < config.PaylineCount; ++paylineID) {
      PaylineData payline = config.GetPaylineData(paylineID);
      if (!payline.Enabled)
        continue;

      float pays1 = 0.0f;
      float pays2 = 0.0f;

      //track all the highest matched symbols
      int selected1 = 0;
      int selected2 = 0;

      int count1 = 0;
      int count2 = 0;

      List<int> items1 = new List<int>();
      List<int> items2 = new List<int>();

      if (payline.order == PaylineOrder.Payline_LeftToRight || payline.order == PaylineOrder.Payline_BothWays) {

        float multiplier = 1.0f;

        Dictionary<int, int> instances1_ = BuildPaylineInstances(payline, PaylineOrder.Payline_LeftToRight, items1, (float value) => { multiplier *= value; return true; });
        // pays1 starts at 1 so that the multiplier product and the base payout can simply be
        // multiplied into it. For example, two symbols with multipliers 2 and 3 on a base pay of 5
        // give 1 × 6 × 5 = 30.
        if (pays1 == 0)
          pays1 = 1; // 1 is added to the payout to allow for special conditions, but offset here

        pays1 *= multiplier * CalculatePaylinePayout(instances1_, ref selected1);
        // selected1 is a valid key only when some pay was positive, so the count is read only in
        // that case.
        if (pays1 > 0) // recalculate the count
          count1 = instances1_[selected1];
      }

      if (payline.order == PaylineOrder.Payline_RightToLeft || payline.order == PaylineOrder.Payline_BothWays) {

        float multiplier = 1.0f;

        Dictionary<int, int> instances2_ = BuildPaylineInstances(payline, PaylineOrder.Payline_RightToLeft, items2, (float value) => { multiplier *= value; return true; });
        if (pays2 == 0)
          pays2 = 1;

        pays2 *= multiplier * CalculatePaylinePayout(instances2_, ref selected2);
        if (pays2 > 0) // recalculate the count
          count2 = instances2_[selected2];
      }

      // Find highest pay for the payline
      payline.PayAmount = Mathf.Max(pays1, pays2);
      payline.Active = payline.PayAmount > 0;

      if (payline.Active) {

        // Then, validate the symbols and populate the HUD
        if (payline.PayAmount == pays1) {
          payline.SymbolID = selected1;
          payline.SymbolCount = count1;

          for (int i = 0; i < items1.Count; ++i) {
            // items1[i] is the slot on reel i, because the left-to-right walk starts at reel 0.
            reels[i].symbols[items1[i]].validPaylines.Add(paylineID, true);
          }
        } else {
          payline.SymbolID = selected2;
          payline.SymbolCount = count2;

          for (int i = 0; i < items2.Count; ++i) {
            // The right-to-left walk starts at the last reel, so items2[i] belongs to reel
            // ReelsCount - i - 1.
            reels[ReelsCount - i - 1].symbols[items2[i]].validPaylines.Add(paylineID, true);
          }
        }
      }
    }

    CalculateScatterPayout();

  }

  /// <summary>
  /// Applies server results instead of evaluating locally. It resets validPaylines and symbol pays,
  /// then marks slots from each match.
  /// </summary>
  public void ProcessCurrentMatches() {

    if (currentPaylineMatches == null) {
      Debug.LogError("No payline matches provided");
      return;
    }

    //reset all valid paylines
    for (int i = 0, n1 = reels.Count; i < n1; ++i) {
      ReelsetTypes.ReelData reel = reels[i];
      for (int j = 0, n2 = reel.Height; j < n2; ++j) {
        Dictionary<int, bool> validPaylines = reel.symbols[j].validPaylines;
        if (validPaylines.Count > 0)
          validPaylines.Clear();
      }
    }

    for (int j = 0; j < symbols.SymbolCount; ++j) {
      SymbolData symbolData = symbols.GetSymbolData(j);
      symbolData.pays = 0.0f;
      symbolData.forceAnimation = false;
    }

    PMNetworkGame.SSMatchDataList matches = currentPaylineMatches.paylines;

    PaylineConfig config = paylines.GetPaylineConfig(paylines.activeConfig);
    if (config.Dynamic) {
      config.ClearPaylines();
    }

    // Dynamic configs get a new payline per server entry. Fixed configs map the key onto an
    // existing payline ID.
    foreach (KeyValuePair<string, PMNetworkGame.SSMatchData> payline in matches) {

      PMNetworkGame.SSMatchData localMatchData = payline.Value;
      PaylineData localPaylineData = null;
      int localID = -1;

      if (config.Dynamic) {
        localID = config.PaylineCount;
        config.PaylineCount++;
        localPaylineData = config.GetPaylineData(localID);
        if (config.fromServerColors != null && config.fromServerColors.Count > 0) {
          int selected = UnityEngine.Random.Range(0, config.fromServerColors.Count);
          localPaylineData.color = config.fromServerColors[selected] * paylineLine.color;
        }
        localPaylineData.elements.Clear();
        // symbols_location is a comma-separated list of "reel:row" pairs with 0-based rows. The
        // row is stored +1 to keep the 1-based element convention.
        string[] symbols_location = localMatchData.symbols_location.Split(',');
        foreach (string location in symbols_location) {
          string[] coords = location.Split(':');
          int row = Int32.Parse(coords[1]) + 1;
          localPaylineData.elements.Add(row);
        }
        //fill in padding
        for (int j = localPaylineData.elements.Count; j < reels.Count; j++) {
          if (localPaylineData.elements[j - 1] <= reels[j].visibleSymbols) {
            localPaylineData.elements.Add(localPaylineData.elements[j - 1]);
          } else {
            localPaylineData.elements.Add(reels[j].visibleSymbols);
          }
        }
      } else {
        // Keys look like "pl_N". Substring(3) drops the prefix and the 1-based N becomes a 0-based
        // ID. The payline count grows to include that ID.
        localID = Int32.Parse(payline.Key.Substring(3)) - 1; // pl_1 -> 0
        if (config.PaylineCount <= localID)
          config.PaylineCount = localID + 1;
        localPaylineData = config.GetPaylineData(localID);
      }

      localPaylineData.Active = true;
      localPaylineData.Enabled = true;

      foreach (KeyValuePair<string, PMNetworkGame.SSMatchData.SSMatchInfo> match in localMatchData.matches) {

        localPaylineData.PayAmount += match.Value.coins;
        // The match key carries the symbol name after the first '-'. SymbolID is overwritten by
        // each match, but the loop ends after the first one.
        localPaylineData.SymbolID = symbols.GetSymbolID(match.Key.Substring(match.Key.IndexOf("-") + 1));
        localPaylineData.SymbolCount = 0;

        string[] symbol_mask = match.Value.match_mask.Split(',');
        string[] symbols_location = localMatchData.symbols_location.Split(',');

        for (int j = 0; j < symbol_mask.Length; j++) {

          //update symbols for payline
          //if there are still symbols missing then they will be ignored
          if (symbol_mask[j] == "1") {
            localPaylineData.SymbolCount++;
            string[] symbol_location = symbols_location[j].Split(':');
            int symbol_x = Int32.Parse(symbol_location[0]);
            int symbol_y = Int32.Parse(symbol_location[1]);
            reels[symbol_x].symbols[reels[symbol_x].TargetToReel(symbol_y)].validPaylines.Add(localID, true);
            if (symbol_x < localPaylineData.elements.Count)
              localPaylineData.elements[symbol_x] = symbol_y + 1;
          } else { // update symbol position of matcher
            //if missing symbols still attempt to update locations
            string[] symbol_location = symbols_location[j].Split(':');
            int symbol_x = Int32.Parse(symbol_location[0]);
            int symbol_y = Int32.Parse(symbol_location[1]);
            if (symbol_x < localPaylineData.elements.Count)
              localPaylineData.elements[symbol_x] = symbol_y + 1;
          }

        }

        // Only the first match per payline is applied. PayAmount therefore holds that match's
        // coins added to whatever the payline already had.
        break; // break after first match , for wilds
      }

    }

  }

  /// <summary>
  /// Reports, for each symbol, the longest run seen on any enabled payline in either direction,
  /// plus visible scatter counts. Each count goes to the active handlers once. Dynamic paylines are
  /// built only when the config is still empty.
  /// </summary>
  public void ProcessPaylines() {

    PaylineConfig config = paylines.CurrentConfig;
    if (config == null) {
      Debug.LogWarning("Null payline config");
      return;
    }
    if (config.ReelCount != ReelsCount) {
      Debug.LogWarning("Payline config doesn't match reelset");
      return;
    }

    // Dynamic paylines
    if (config.Dynamic && config.PaylineCount == 0)
      BuildDynamicPaylines(config); 

    //go through our known paylines and find the highest matched symbols
    Dictionary<int, int> symbolMap = new Dictionary<int, int>();
    for (int paylineID = 0; paylineID < config.PaylineCount; ++paylineID) {
      PaylineData payline = config.GetPaylineData(paylineID);
      if (!payline.Enabled)
        continue;

      if (payline.order == PaylineOrder.Payline_LeftToRight || payline.order == PaylineOrder.Payline_BothWays) {
        Dictionary<int, int> instances1 = BuildPaylineInstances(payline, PaylineOrder.Payline_LeftToRight);

        //merge instances with current map
        foreach (int key in instances1.Keys) {
          // Runs from different paylines are merged by maximum, not summed. For example, A×3 on
          // one line and A×4 on another reports A×4.
          if (symbolMap.ContainsKey(key))
            symbolMap[key] = Mathf.Max(symbolMap[key], instances1[key]);
          else
            symbolMap.Add(key, instances1[key]);
        }
      }

      if (payline.order == PaylineOrder.Payline_RightToLeft || payline.order == PaylineOrder.Payline_BothWays) {
        Dictionary<int, int> instances2 = BuildPaylineInstances(payline, PaylineOrder.Payline_RightToLeft);

        //merge instances with current map
        foreach (int key in instances2.Keys) {
          if (symbolMap.ContainsKey(key))
            symbolMap[key] = Mathf.Max(symbolMap[key], instances2[key]);
          else
            symbolMap.Add(key, instances2[key]);
        }
      }
    }

    //run through known scatters and grab the highest count
    for (int i = 0; i < symbols.SymbolCount; ++i) {
      SymbolData symbol = symbols.GetSymbolData(i);
      if (!symbol.scatter)
        continue;
      int count = 0;
      foreach (ReelsetTypes.ReelData reel in reels) {
        for (int j = 0; j < reel.visibleSymbols; ++j) {
          if (reel.symbols[reel.TargetToReel(j)].symbolID == i)
            ++count;
        }
      }
      // Scatter counts are added on top of any line count for the same ID, not maxed.
      if (count > 0) {
        if (symbolMap.ContainsKey(i))
          symbolMap[i] += count;
        else
          symbolMap.Add(i, count);
      }
    }

    //now we send the highest matched symbols per payline to process
    foreach (int symbolID in symbolMap.Keys) {
      foreach (var handler in handlers) {
        if (handler.gameObject.activeInHierarchy) {
          handler.ProcessPaylineSymbol(this, symbolID, symbolMap[symbolID]);
        }
      }
    }
  }

  // Highlights the given payline, using the
  // payline animation symbols provided, otherwise
  // fills the output map with the tiles to highlight
  public void AnimatePayline(int paylineID) {
    PaylineConfig config = paylines.CurrentConfig;
    if (paylineID >= config.PaylineCount)
      return;
    // no highlights first
    NoHighlights();
    // reset all animations
    foreach (ReelsetTypes.ReelData reel in reels) {
      for (int i = 0; i < reel.visibleSymbols; ++i) {
        int j = reel.VisibleToReel(i);
        ReelsetTypes.ReelSymbol symbol = reel.symbols[j];
        int id = symbol.symbolID;
        // A symbol taller than one slot is drawn from its top slot. Hidden slots walk upward,
        // wrapping around the reel strip, while the symbol ID stays the same.
        while (!symbol.visible) { // check whether we are hidden behind a wild symbol
          j = (reel.Height + j - 1) % reel.Height;
          ReelsetTypes.ReelSymbol last = reel.symbols[j];
          if (id != last.symbolID)
            break;
          symbol = last;
        }
        //disable animations that belong to symbols
        SymbolData symbolData = symbols.GetSymbolData(symbol.symbolID);
        if (!symbolData.animateOnLand && (!symbolData.scatter || symbolData.wildcard)) {
          if (symbol.animated)
            symbol.resetAnimation = symbolData.resetAnimation;
          symbol.animated = false;
          symbol.frameID = 0;
          if (symbolData.animation.canAnimate)
            symbolData.animation.SetCurrentFrame(symbol.material, 0);
        } else { // don't disable animations for symbols that animate on land
          if (symbol.animated)
            symbol.fullBright = true;
        }
      }
      //disable animations that belong to overlays
      foreach (ReelsetTypes.SymbolOverlay overlay in reel.overlays) {
        OverlayData overlayData = overlays.GetOverlayData(overlay.overlayID);
        int symbolID = overlay.spin ? reel.ReelToVisible(overlay.symbolID) : overlay.symbolID;
        // An overlay follows the animated state of the slot it is anchored to. Spinning overlays
        // store a reel index that has to be converted to a visible row first.
        overlay.fullBright = overlay.animated = reel.symbols[reel.VisibleToReel(symbolID)].animated;
        if (overlay.animated)
          overlay.resetAnimation = true;
        if (!overlay.animated && overlay.animationSpeed != 0) {
          overlay.currentFrame = overlay.startFrame;
          if (overlayData.animation.canAnimate)
            overlayData.animation.SetCurrentFrame(overlay.material, 0);
        }
      }
    }
    PaylineData payline = config.GetPaylineData(paylineID);
    // set up animation
    for (int i = 0; i < payline.elements.Count; ++i) {
      ReelsetTypes.ReelData reel = reels[i];
      int j = reel.VisibleToReel(payline.elements[i] - 1);
      ReelsetTypes.ReelSymbol symbol = reel.symbols[j];
      SymbolData symbolData = symbols.GetSymbolData(symbol.symbolID);
      if (symbol.validPaylines.ContainsKey(paylineID)) { //add animation
        int id = symbol.symbolID;
        while (!symbol.visible) { // Under a wild symbol, go up
          j = (reel.Height + j - 1) % reel.Height;
          ReelsetTypes.ReelSymbol last = reel.symbols[j];
          if (id != last.symbolID) {
            //See if it spans multiple reels
            if (reel.id > 0) {
              j = reel.ReelToVisible(j + 1);
              reel = reels[reel.id - 1];
              j = reel.VisibleToReel(j);
              last = reel.symbols[j];
              if (id != last.symbolID) {
                break;
              }
            } else
              break;
          }
          symbol = last;
        }
        // If no visible top slot was found, nothing is animated for this reel.
        if (!symbol.visible)
          continue;
        symbol.fullBright = true;
        symbol.animated = true;
        symbol.frameID = 0;
        symbol.animDirection = 1f;
        //highlight animation on overlays too!
        foreach (ReelsetTypes.SymbolOverlay overlay in reel.overlays) {
          OverlayData overlayData = overlays.GetOverlayData(overlay.overlayID);
          if (overlayData.SymbolID == symbol.symbolID) {
            // Only the overlay anchored at this symbol's slot is restarted. Spinning overlays
            // compare against the reel index, fixed ones against the visible row.
            if (overlay.symbolID == (overlay.spin ? j : payline.elements[i] - 1)) { // check if the symbol is the "anchor" position (for spinning too)
              overlay.fullBright = overlay.animated = symbol.animated;
              overlay.currentFrame = overlay.startFrame;
              overlayData.animation.SetCurrentFrame(overlay.material, 0);
            }
          }
        }
        if (symbolData.animSound && !alreadyAnimated.ContainsKey(symbolData.animSound.GetHashCode())) {
          PMMusicSource.instance.PlayOneShot(symbolData.animSound, 1.0f);
          alreadyAnimated.Add(symbolData.animSound.GetHashCode(), true);
        }
      }
    }
    // create symbol on/off frames
    ClearPaylineBoxes();
    ShowPaylineBoxes(paylineID, payline.color * paylineLine.color);
  }

  // Should be called after all the paylines have
  // been animated, or known not to animate, this function
  // contains all the processing logic so the game can run
  // independently. This function animates a win for scatters
  // and returns true if one or more have won
  public bool AnimateWinningScatters() {
    bool won = false;
    for (int i = 0; i < symbols.SymbolCount; ++i) { // go through all the symbols
      SymbolData symbol = symbols.GetSymbolData(i);
      if (!symbol.scatter && !symbol.animateOnLand && !symbol.forceAnimation)
        continue;
      if (symbol.pays > 0f || symbol.animateOnLand || symbol.forceAnimation) {
        foreach (ReelsetTypes.ReelData reel in reels) { // go through all the reels
          for (int ii = 0; ii < reel.visibleSymbols; ++ii) {
            int j = reel.TargetToReel(ii);
            ReelsetTypes.ReelSymbol reelSymbol = reel.symbols[j];
            if (reelSymbol.symbolID == i) {
              won |= symbol.pays > 0f || symbol.forceAnimation;
              reelSymbol.animated = true;
              reelSymbol.animDirection = 1f;
              reelSymbol.fullBright = true;
              reelSymbol.resetAnimation = true;
              if (symbol.animSound && !alreadyAnimated.ContainsKey(symbol.animSound.GetHashCode())) {
                PMMusicSource.instance.PlayOneShot(symbol.animSound, 1.0f);
                alreadyAnimated.Add(symbol.animSound.GetHashCode(), true);
              }
            }
          }
          //enabled any linked animations
          foreach (ReelsetTypes.SymbolOverlay overlay in reel.overlays) {
            OverlayData overlayData = overlays.GetOverlayData(overlay.overlayID);
            if (overlayData.SymbolID != i) // check if the symbol is attached
              continue;
            int j = overlay.spin ? reel.ReelToVisible(overlay.symbolID) : overlay.symbolID;
            // Overlays anchored outside the visible rows are skipped, because VisibleToReel would
            // not map them.
            if (j >= reel.visibleSymbols)
              continue;
            j = reel.VisibleToReel(j);
            if (reel.symbols[j].animated) {
              overlay.animated = true;
              overlay.loop = true;
              overlay.fullBright = true;
              overlay.resetAnimation = true;
            }
          }
        }
      }
    }
    return won;
  }

  // Stop the animation for the give payline, if the
  // animation is in progress for it
  public void StopPaylineAnimation(int paylineID) {
    if (paylineID >= paylines.CurrentConfig.PaylineCount)
      return;
    PaylineData payline = paylines.CurrentConfig.GetPaylineData(paylineID);
    for (int i = 0; i < payline.elements.Count; ++i) {
      ReelsetTypes.ReelData reel = reels[i];
      int j = reel.VisibleToReel(payline.elements[i] - 1);
      if (!reel.symbols[j].validPaylines.ContainsKey(paylineID)) // check if valid
        continue;
      while (!reel.symbols[j].visible) { // Under a wild symbol, go up
        j = (j - 1 + reel.Height) % reel.Height;
      }
      ReelsetTypes.ReelSymbol symbol = reel.symbols[j];
      symbol.animated = false;
      symbol.fullBright = false;
      symbol.animDirection = 1f;
      symbol.frameID = 0f;
    }
  }

  // Returns true if the payline has reached
  // the desired state
  public bool PaylineAnimationCompleted(int paylineID) {
    if (paylineID >= paylines.CurrentConfig.PaylineCount)
      return true;
    PaylineData payline = paylines.CurrentConfig.GetPaylineData(paylineID);
    for (int i = 0; i < payline.elements.Count; ++i) {
      ReelsetTypes.ReelData reel = reels[i];
      int j = reel.VisibleToReel(payline.elements[i] - 1);
      while (!reel.symbols[j].visible) { // Under a wild symbol, go up
        j = (j - 1 + reel.Height) % reel.Height;
      }
      ReelsetTypes.ReelSymbol symbol = reel.symbols[j];
      SymbolData symbolData = symbols.GetSymbolData(symbol.symbolID);
      if (symbolData.animation.canAnimate && !symbol.loopAnimation && symbol.frameID < symbolData.animation.MaxFrames - 1) {
        return false;
      }
    }
    return true;
  }

  // Clears all the payline boxes and lines
  public void ClearPaylineBoxes() {
    foreach (var box in paylineBoxes)
      materialPool.Release(box.material);
    foreach (var line in paylineLines)
      materialPool.Release(line.material);
    paylineBoxes.Clear();
    paylineLines.Clear();

    // Hide contents of payline container if set
    if (paylinesContainer != null) {
      foreach (Transform child in paylinesContainer.transform) {
        child.gameObject.SetActive(false);
      }
    }
  }

  // Populates the paylineBoxes and paylineLines values
  public void ShowPaylineBoxes(int paylineID, Color color) {
    if (!paylinesContainer) {
      if (!paylineBox && !drawPayLineNoBox || !paylineLine) // don't show if not provided
        return;
    }
    // Get all the positions to build at
    if (paylineID >= paylines.CurrentConfig.PaylineCount)
      return;
    PaylineData payline = paylines.CurrentConfig.GetPaylineData(paylineID);

    // Build the boxes
    for (int i = 0; i < reels.Count; ++i) {

      // Elements are clamped to the last one, so a payline shorter than the reel set repeats its
      // final row on the remaining reels.
      int firstElement = Math.Min(payline.elements.Count - 1, i), nextElement = Math.Min(payline.elements.Count - 1, i + 1);
      if (!drawPayLineNoBox && !paylinesContainer) {
        // The box for the current symbol
        ReelsetTypes.PaylineBox pbox = new ReelsetTypes.PaylineBox();
        pbox.symbolID = Math.Min(reels[i].visibleSymbols - 1, payline.elements[firstElement] - 1);
        pbox.material = materialPool.Get(paylineBox);
        // Check which symbol is the payline on and whether wild and scatter boxes are drawn
        int sym = reels[i].symbols[reels[i].VisibleToReel(payline.elements[firstElement] - 1)].symbolID;
        if (sym < 2 && !drawWildAndScatterBox)
          pbox.material.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        else
          pbox.material.color = color;
        // Boxes get renderQueue +3 and lines +2, so boxes render after, and over, the connecting
        // lines.
        pbox.material.renderQueue = paylineBox.renderQueue + 3;
        paylineBoxes.Add(pbox);
      }

      // The line connecting to the next visible reel
      if (i < reels.Count - 1) {
        if (drawPaylineLines || paylinesContainer) {
          ReelsetTypes.PaylineLine pbLine = new ReelsetTypes.PaylineLine();
          // Rows are flipped so that 0 is the bottom. For example, with 3 visible rows, element 1
          // (top) gives source 2 and element 3 gives 0.
          pbLine.source = reels[i].visibleSymbols - Math.Min(reels[i].visibleSymbols, payline.elements[firstElement]);
          pbLine.destination = reels[i + 1].visibleSymbols - Math.Min(reels[i + 1].visibleSymbols, payline.elements[nextElement]);
          pbLine.id = paylineID;
          if (!paylinesContainer) {
            pbLine.material = materialPool.Get(paylineLine);
            pbLine.material.color = color;
            pbLine.material.renderQueue += 2;
          }
          paylineLines.Add(pbLine);
        }
      }
    }
  }

  /// <summary>
  /// Returns 0 for a missing list or an out-of-range reel, so callers can index past the configured
  /// biases.
  /// </summary>
  public float GetPaylineLineBias(int i) {
    if (paylineLineBias == null || i < 0 || i >= paylineLineBias.Count)
      return 0f;
    return paylineLineBias[i];
  }

  /// <summary>
  /// Intersects the infinite lines through each pair of points in the form Ax + By = C, using only
  /// x and y. Near-parallel lines (|delta| ≤ 1e-5) return false and leave intersect at zero.
  /// </summary>
  private bool LineIntersectionPoint(out Vector3 intersect, Vector3 ps1, Vector3 pe1, Vector3 ps2, Vector3 pe2) {
    intersect = Vector3.zero;
    // Get A,B,C of first line - points : ps1 to pe1
    float A1 = pe1.y - ps1.y;
    float B1 = ps1.x - pe1.x;
    float C1 = A1 * ps1.x + B1 * ps1.y;

    // Get A,B,C of second line - points : ps2 to pe2
    float A2 = pe2.y - ps2.y;
    float B2 = ps2.x - pe2.x;
    float C2 = A2 * ps2.x + B2 * ps2.y;

    // Get delta and check if the lines are parallel
    float delta = A1 * B2 - A2 * B1;
    if (delta <= 0.00001f && delta >= -0.00001f)
      return false;

    // now return the Vector2 intersection point
    intersect.x = (B2 * C1 - B1 * C2) / delta;
    intersect.y = (A1 * C2 - A2 * C1) / delta;

    return true;
  }

  /// <summary>
  /// Quad i uses vertices 4i..4i+3 as two triangles (0,2,1) and (2,0,3). The UVs run 0,0 → 1,0 →
  /// 1,1 → 0,1 in vertex order.
  /// </summary>
  private void FillTris(int i, ref int[] tris, ref Vector2[] uvs) {
    tris[i * 6] = i * 4;
    tris[i * 6 + 1] = i * 4 + 2;
    tris[i * 6 + 2] = i * 4 + 1;
    tris[i * 6 + 3] = i * 4 + 2;
    tris[i * 6 + 4] = i * 4;
    tris[i * 6 + 5] = i * 4 + 3;
    uvs[i * 4].x = 0f;
    uvs[i * 4].y = 0f;
    uvs[i * 4 + 1].x = 1f;
    uvs[i * 4 + 1].y = 0f;
    uvs[i * 4 + 2].x = 1f;
    uvs[i * 4 + 2].y = 1f;
    uvs[i * 4 + 3].x = 0f;
    uvs[i * 4 + 3].y = 1f;
  }

  /// <summary>
  /// Builds a band of half-height yOffset from the source row to the destination row. The +0.5
  /// centers it in the slot. xOffset shifts the ends perpendicular to a slanted segment, so the
  /// band keeps the same thickness.
  /// </summary>
  private void FillVerts(int i, int source, int destination, int currentBias, int nextBias, ref Vector3[] verts, float baseOffset, float xInc, float xOffset, float yOffset) {
    int j = i * 4;
    verts[j].x = baseOffset + xOffset;
    verts[j].y = source - yOffset + 0.5f + GetPaylineLineBias(currentBias);
    ++j;
    verts[j].x = baseOffset + xInc + xOffset;
    verts[j].y = destination - yOffset + 0.5f + GetPaylineLineBias(nextBias);
    ++j;
    verts[j].x = baseOffset + xInc - xOffset;
    verts[j].y = destination + yOffset + 0.5f + GetPaylineLineBias(nextBias);
    ++j;
    verts[j].x = baseOffset - xOffset;
    verts[j].y = source + yOffset + 0.5f + GetPaylineLineBias(currentBias);
  }

  /// <summary>
  /// Ping-pongs paylineLineFrame between 0 and ALPHA_MAX. DrawPaylineBoxes shows lines only while
  /// it is below 0.5, which makes them blink.
  /// </summary>
  protected void UpdatePaylineBoxes() {
    if (paylinesContainer != null || drawPayLineNoBox) {
      paylineLineFrame += ALPHA_STEP * paylineAnimDirection;
      if (paylineLineFrame > ALPHA_MAX || paylineLineFrame < 0) {
        paylineAnimDirection *= -1f;
        paylineLineFrame = Mathf.Max(0, Mathf.Min(ALPHA_MAX, paylineLineFrame));
      }
    }
  }

  protected void DrawPaylineBoxes() {

    //temporary hack for paylines container (assumes paylines are on other Reelset)
    if (paylinesContainer != null) {
      int prevID = -1;
      foreach (var line in paylineLines) {
        if (prevID == line.id)
          continue;
        prevID = line.id;
        // paylineLines holds one entry per reel gap with the same id, so each child "Line_N" is
        // toggled once per payline.
        paylinesContainer.transform.FindChild("Line_" + (line.id + 1)).gameObject.SetActive(paylineLineFrame < 0.5f);
      }
    } else if (!drawPayLineNoBox) {

      // Draw the boxes for the symbols
      for (int i = 0; i < paylineBoxes.Count; ++i) {
        ReelsetTypes.PaylineBox box = paylineBoxes[i];
        // Shorter reels are centered against the tallest one. For example, with maxVisibleSymbols
        // 4 and 3 visible rows the offset is 0.5.
        float correction = 0.5f * (maxVisibleSymbols - reels[i].visibleSymbols);
        DrawSymbolMesh(doubleSided ? defaultMesh2Sides : defaultMesh, box.material, correction, i, box.symbolID, useNoClipLayer ? noClipLayer.value : gameObject.layer, 1, ReelsetRendering.baseScale, ReelsetRendering.baseOffset);
      }

      // Draw the boxes for the connecting lines
      Mesh bigMesh = doubleSided ? defaultMesh2Sides : defaultMesh;
      for (int i = 0; i < paylineLines.Count; ++i) {
        ReelsetTypes.PaylineLine line = paylineLines[i];
        float source = 0.5f * (maxVisibleSymbols - reels[i].visibleSymbols) + line.source;
        float destination = 0.5f * (maxVisibleSymbols - reels[i + 1].visibleSymbols) + line.destination;
        float xCorrection = (reels[i + 1].symbolOffset.x - reels[i].symbolOffset.x);
        float xPos = (reels[i + 1].symbolOffset.x + reels[i].symbolOffset.x) * 0.5f;
        float widthCorrection = reelGap * symbolWidth + xCorrection;
        float heightCorrection = (destination - source) * symbolHeight;
        float rotation = Mathf.Atan2(heightCorrection, widthCorrection) * Mathf.Rad2Deg;
        float xScale = Mathf.Sqrt(widthCorrection * widthCorrection + heightCorrection * heightCorrection) / bigMesh.bounds.size.x;
        // Slanted segments are drawn at half thickness.
        float yScale = ((rotation != 0f ? 0.5f : 1f) * 0.05f * symbolHeight) / bigMesh.bounds.size.y;
        Matrix4x4 matrix = Matrix4x4.TRS(new Vector3((i + 0.5f) * symbolWidth + xPos, 0.5f * (source + destination) * symbolHeight, 0f), Quaternion.AngleAxis(rotation, new Vector3(0f, 0f, 1f)), new Vector3(xScale, yScale, 1f));
        Graphics.DrawMesh(bigMesh, transform.localToWorldMatrix * symbolOffset * matrix, line.material, useAnimLayer ? animLayer.value : useNoClipLayer ? noClipLayer.value : gameObject.layer);
      }
    } else {
      Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(symbolWidth, symbolHeight, 1f));
      int currentID = -1;
      List<int> batches = new List<int>();
      // Consecutive lines with the same payline id form one batch. Each batch becomes one mesh.
      for (int i = 0; i < paylineLines.Count; ++i) {
        ReelsetTypes.PaylineLine line = paylineLines[i];
        if (line.id != currentID) {
          batches.Add(0);
          currentID = line.id;
        }
        ++(batches[batches.Count-1]);
      }

      int batch = 0;
      foreach (int linesInBatch in batches) {
        if (linesInBatch <= 0){
          continue;
        }
        // The key is the sequence of source-destination rows, so any payline with the same shape
        // reuses the cached mesh.
        string batchKey = string.Empty;
        for (int i = 0; i < linesInBatch; ++i) {
          batchKey += paylineLines[batch+i].source + "-" + paylineLines[batch+i].destination + ",";
        }
        Mesh line = null;
        Material mat = null;
        if (!paylineCache.TryGetValue(batchKey, out line)) {
          line = new Mesh();
          // One quad per segment plus a lead bar (quad 0) before the first segment and a tail bar
          // (quad n+1) after the last. Segment k occupies quad k+1.
          Vector3[] verts = new Vector3[(linesInBatch+2) * 4];
          int[] tris = new int[(linesInBatch + 2) * 6];
          Vector2[] uvs = new Vector2[(linesInBatch+2) * 4];
          for (int i = 0; i < linesInBatch; ++i) {
            ReelsetTypes.PaylineLine currLine = paylineLines[batch];
            if (i == 0){
              mat = currLine.material;
            }
            for (int j = 0; j < 4; ++j)
              verts[i * 4 + j].z = 0f;

            // Add a bar before the first line
            if (i == 0) {
              FillVerts(i, currLine.source, currLine.source, i, i, ref verts, 0f, 0.5f, 0f, paylineLineHeight);
              FillTris(i, ref tris, ref uvs);
            }
            // Add a bar after the last line
            else if (i == linesInBatch - 1) {
              FillVerts(i + 2, currLine.destination, currLine.destination, i + 1, i + 1, ref verts, i + 1.5f, 0.5f, 0f, paylineLineHeight);
              FillTris(i + 2, ref tris, ref uvs);
            }

            float rad = Mathf.Atan2(currLine.destination + GetPaylineLineBias(i + 1) - currLine.source - GetPaylineLineBias(i), 1f);
            float xOffset = paylineLineHeight * Mathf.Sin(rad);
            float yOffset = paylineLineHeight * Mathf.Cos(rad);
            FillVerts(i + 1, currLine.source, currLine.destination, i, i + 1, ref verts, i + 0.5f, 1f, xOffset, yOffset);
            FillTris(i + 1, ref tris, ref uvs);
            batch++;
          }
          // Calculate intersection points between adjacent lines to create more consistent widths
          for (int i = 0; i <= linesInBatch; ++i) {
            Vector3 intersect = new Vector3();
            if (LineIntersectionPoint(out intersect, verts[i * 4], verts[i * 4 + 1], verts[(i + 1) * 4 + 1], verts[(i + 1) * 4])) {
              verts[i * 4 + 1] = intersect;
              verts[(i + 1) * 4] = intersect;
            }
            if (LineIntersectionPoint(out intersect, verts[i * 4 + 3], verts[i * 4 + 2], verts[(i + 1) * 4 + 2], verts[(i + 1) * 4 + 3])) {
              verts[i * 4 + 2] = intersect;
              verts[(i + 1) * 4 + 3] = intersect;
            }
          }
          line.vertices = verts;
          line.triangles = tris;
          line.uv = uvs;
          line.RecalculateBounds();
          line.RecalculateNormals();
          paylineCache.Add(batchKey, line);
        } else {
          mat = paylineLines[batch].material;
          // On a cache hit, the loop that advances batch is skipped, so the offset is moved past
          // the batch here.
          batch += linesInBatch;
        }

        if (paylineLineFrame < 0.5f) {
          Graphics.DrawMesh(line, transform.localToWorldMatrix * matrix, mat, useAnimLayer ? animLayer.value : useNoClipLayer ? noClipLayer.value : gameObject.layer);
        }
      }
    } //end of else draw populate mesh and draw it
  }

  // Highlights the given payline
  public void HighlightPayline(int paylineID) {
    if (paylineID >= paylines.GetPaylineConfig(paylines.activeConfig).PaylineCount) {
      Debug.LogWarning("Invalid payline id");
      return;
    }
    if (paylines.GetPaylineConfig(paylines.activeConfig).ReelCount != ReelsCount) {
      Debug.LogWarning("Payline configuration doesn't match reelset");
      return;
    }
    PaylineData payline = paylines.GetPaylineConfig(paylines.activeConfig).GetPaylineData(paylineID);
    // reset all animations
    foreach (ReelsetTypes.ReelData reel in reels) {
      foreach (ReelsetTypes.ReelSymbol symbol in reel.symbols) {
        symbol.fullBright = false;
        symbol.animated = false;
        symbol.frameID = 0;
        if (symbol.material)
          symbols.GetSymbolData(symbol.symbolID).animation.SetCurrentFrame(symbol.material, 0);
      }
    }
    // set up animation
    for (int i = 0; i < payline.elements.Count; ++i) {
      ReelsetTypes.ReelData reel = reels[i];
      int j = reel.VisibleToReel(payline.elements[i] - 1);
      while (!reel.symbols[j].visible) { // Under a wild or scatter symbol, go up
        j = (j + reel.Height - 1) % reel.Height;
      }
      reel.symbols[j].fullBright = true;
    }
    ClearPaylineBoxes();
    ShowPaylineBoxes(paylineID, payline.color);
  }

  public override void FullHighlight() {
    base.FullHighlight();
    // Full highlight replaces any payline display, so the boxes and lines are cleared.
    ClearPaylineBoxes();
  }

}
