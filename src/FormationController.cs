/*
 * Chooses which formation (a LevelData) to spawn next from the current level set, based on the
 * distance in this run and the player's best distance. GetFormation raises the stored best and the
 * expert ratio, then maps the distance to a difficulty. That difficulty goes to
 * GetRandomFormationByMeterLevel, which takes a category from a batch of per-category counts built
 * from the difficulty's formation order. It then gathers that category's levels that are not among
 * recently used ids and makes a weighted pick. The batch, the recent-id list and the scratch list
 * persist between calls until Reset clears them.
 */
using UnityEngine;
using System.Collections.Generic;

public class FormationController
{
    /// <summary>
    /// One category and how many more picks it gets in the current batch; being a struct, a changed
    /// copy must be written back into the list.
    /// </summary>
    private struct FormationCount
    {
        public int cid;
        public int remainingCount;

        public FormationCount(int cid, int remainingCount)
        {
            this.cid = cid;
            this.remainingCount = remainingCount;
        }
    }

    DataManager _dataManager;
    LevelData[] _levels;
    /// <summary>
    /// Current batch of category counts, consumed front to back and rebuilt only once every
    /// remaining count reaches zero.
    /// </summary>
    List<FormationCount> _currentFormationCounts = new List<FormationCount>();
    DifficultySettings.DifficultyMeter[] _difficultyMeters;
    DifficultySettings.FormationOrder[] _formationOrders;

    /// <summary>
    /// Ids of recently returned levels, oldest first, kept to at most LimitToRememberFormation
    /// entries.
    /// </summary>
    List<int> lastUsedFormations;
    List<LevelData> tmpLevelsToPick;

    int _currentDifficulty;
    float _maxReachedMeters;
    /// <summary>
    /// Scale from 0 to 1 applied to the weight of non-newbie levels; at 0 only newbie levels can
    /// win a weighted pick.
    /// </summary>
    float _expertLevelRatio;


    //for leveling
    private const int LimitToRememberFormation = 15;
    private float _minMetersForNewbie = 50f;
    private float _maxMetersForNewbie = 500f;
    private float _maxMetersForWave = 150f;
    private float _minMetersForWave;
    public bool isFormationWaveEnabled = true;

    public FormationController(string levelSetKey)
    {
        _dataManager = DataManager.Instance;
        _levels = _dataManager.GetLevels(levelSetKey);
        _difficultyMeters = _dataManager.difficultySettings.difficultyMeters;
        _formationOrders = _dataManager.difficultySettings.formationOrders;
        _minMetersForNewbie = _dataManager.difficultySettings.minMetersForNewbie;
        _maxMetersForNewbie = _dataManager.difficultySettings.maxMetersForNewbie;
        _minMetersForWave = _dataManager.difficultySettings.minMetersForWave;
        _maxMetersForWave = _dataManager.difficultySettings.maxMetersForWave;
        lastUsedFormations = new List<int>(LimitToRememberFormation);
        tmpLevelsToPick = new List<LevelData>(_levels.Length);

        _maxReachedMeters = _dataManager.userData.maxReachedMeters;
        UpdateExpertLevelRatio();
    }

    void SetMaxReachedMeters(float meters)
    {
        // Only raises the stored best; a smaller value passed in changes nothing.
        if (_maxReachedMeters < meters)
        {
            _maxReachedMeters = meters;
            UpdateExpertLevelRatio();
        }
    }

    void UpdateExpertLevelRatio()
    {
        // Worked example with min 50 and max 500: a best of 200 gives (200 - 50) / 200 = 0.75, a
        // best above 500 gives 1, and a best of 50 or less gives 0.
        if (_maxReachedMeters > _minMetersForNewbie)
            _expertLevelRatio = ((_maxReachedMeters > _maxMetersForNewbie) ? 1f : ((_maxReachedMeters - _minMetersForNewbie) / _maxReachedMeters));
        else
            _expertLevelRatio = 0;
    }

    public bool ShowFormationAsWave(float meters)
    {
        if (_maxMetersForNewbie <= 0 || !isFormationWaveEnabled)
            return false;

        return meters > _minMetersForWave && meters < _maxMetersForWave;
    }

    public LevelData GetFormation(float meters, float maxReachedMeters)
    {
        SetMaxReachedMeters(maxReachedMeters);
        return GetRandomFormationByMeterLevel(GetCurrentDifficulty(meters));
    }

    LevelData GetRandomFormationByMeterLevel(int difficulty)
    {
        if (_levels == null || _levels.Length == 0)
            return null;

        bool allFormationUsedBefore = false;
        // Fills tmpLevelsToPick with the chosen category's levels that are not in
        // lastUsedFormations, and takes one from that category's remaining count.
        GetLevelsByDifficulty(difficulty, ref tmpLevelsToPick, lastUsedFormations, out allFormationUsedBefore);
        
        // When every level of the category is in the recent list nothing was added, so the memory
        // is cleared and the lookup repeated; that second call takes another count from the batch.
        if (allFormationUsedBefore)
        {
            lastUsedFormations.Clear();
            GetLevelsByDifficulty(difficulty, ref tmpLevelsToPick, lastUsedFormations, out allFormationUsedBefore);
        }

        // At a ratio of 0 every non-newbie candidate weighs 0, so a list with no weighted newbie
        // level yields null; the retry at ratio 1 uses the full configured weights.
        LevelData res = PickARandomLevel(tmpLevelsToPick, _expertLevelRatio);

        if (res == null)
        {
            res = PickARandomLevel(tmpLevelsToPick, 1);
        }

        tmpLevelsToPick.Clear();

        bool pickedRandomLevel = false;

        // Last resort when no category gave candidates or every weight was 0: any level of the
        // set, uniformly, even one used recently.
        if (res == null)
        {
            res = _levels[Random.Range(0, _levels.Length)];
            pickedRandomLevel = true;
        }

        if (res != null)
        {
            // Trims from the front so that at most 15 ids remain after the add below; with 15
            // stored, one is removed and the new id makes 15 again.
            if (lastUsedFormations.Count >= LimitToRememberFormation)
                lastUsedFormations.RemoveRange(0, lastUsedFormations.Count - LimitToRememberFormation + 1);

            // A weighted pick can never already be in the list, since used ids were filtered out;
            // only the uniform fallback can repeat an id, and that id is not stored twice.
            if (!pickedRandomLevel || !lastUsedFormations.Contains(res.id))
                lastUsedFormations.Add(res.id);
        }

        return res;
    }

    bool GetLevelsByDifficulty(int difficulty, ref List<LevelData> levelsToPick, List<int> usedFormations, out bool allFormationUsedBefore)
    {
        // A new batch starts only when the old one is used up, so a difficulty change during a
        // batch takes effect with the next batch.
        if (!HasFormationToShow())
        {
            _currentFormationCounts.Clear();

            DifficultySettings.FormationOrder order = GetFormationOrder(difficulty);
            // Records the difficulty of the order actually found, which may be lower than the one
            // asked for.
            _currentDifficulty = order.difficulty;
            foreach (DifficultySettings.FormationCounts catCount in order.formationCounts)
            {
                // Unity's integer Random.Range excludes the upper bound: minCount 2 and maxCount 5
                // give 2, 3 or 4 picks.
                _currentFormationCounts.Add(new FormationCount(catCount.cId, Random.Range(catCount.minCount, catCount.maxCount)));
            }
        }
        
        for (int i = 0; i < _currentFormationCounts.Count; i++)
        {
            FormationCount count = _currentFormationCounts[i];
            if (count.remainingCount > 0)
            {
                count.remainingCount -= 1;
                _currentFormationCounts[i] = count;
                return GetLevelsByCategory(count.cid, ref levelsToPick, usedFormations, out allFormationUsedBefore);
            }
        }

        allFormationUsedBefore = false;
        return false;
    }

    bool HasFormationToShow()
    {
        foreach (FormationCount count in _currentFormationCounts)
        {
            if (count.remainingCount > 0)
                return true;
        }

        return false;
    }

    bool GetLevelsByCategory(int catId, ref List<LevelData> levelsToPick, List<int> usedFormations, out bool allFormationUsedBefore)
    {
        int count = 0;
        int usedCount = 0;
        foreach (LevelData lvl in _levels)
        {
            if (lvl.catId == catId)
            {
                count++;

                if (!usedFormations.Contains(lvl.id))
                    levelsToPick.Add(lvl);
                else
                    usedCount++;
            }
        }

        // True only when the category has levels and all of them were skipped; an unknown category
        // id gives false and adds nothing.
        allFormationUsedBefore = count > 0 && count == usedCount;
        return count > 0;
    }

    /// <summary>
    /// Looks for an exact difficulty match, then steps down one level at a time; with orders for 0
    /// and 2 only, a request for 3 returns the order for 2.
    /// </summary>
    DifficultySettings.FormationOrder GetFormationOrder(int difficultyLevel)
    {
        foreach (DifficultySettings.FormationOrder fo in _formationOrders)
        {
            if (fo.difficulty == difficultyLevel)
                return fo;
        }

        //recursion with lower difficulty
        if (difficultyLevel > 0)
            return GetFormationOrder(difficultyLevel - 1);

        return new DifficultySettings.FormationOrder();
    }

    LevelData PickARandomLevel(List<LevelData> levels, float expertLevelRatio)
    {
        if (levels == null || levels.Count == 0)
            return null;

        // Worked example with weights 2, 0 and 3: the total is 5; a draw of 4 passes running sums
        // 2, 2 and 5 and returns the third, while a draw of exactly 2 returns the first.
        float totalWeight = 0.0f;
        foreach (LevelData level in levels)
        {
            totalWeight += GetRandomWeight(level, expertLevelRatio);
        }

        // Pick a random val between 0 and the sum of levels' weights
        float val = Random.Range(0f, totalWeight);

        // Go through all the levels and keep adding the weight until the val is reached
        float weightSoFar = 0.0f;
        foreach (LevelData level in levels)
        {
            weightSoFar += GetRandomWeight(level, expertLevelRatio);
            // A level without weight is never returned, so a total weight of 0 gives null.
            if (weightSoFar >= val && weightSoFar > 0)
                return level;
        }

        return null;
    }

    float GetRandomWeight(LevelData levelData, float expertLevelRatio)
    {
        // Newbie levels keep their full weight; others scale with the expert ratio, so weight 4 at
        // ratio 0.75 becomes 3.
        return levelData.isForNewbie ? levelData.randomWeight : levelData.randomWeight * expertLevelRatio;
    }

    /// <summary>
    /// Returns the highest level whose threshold is strictly below the distance, whatever the array
    /// order; with 100 m for level 1 and 300 m for level 2, both 250 m and 300 m give 1.
    /// </summary>
    public int GetCurrentDifficulty(float meters)
    {
        int difficultyLevel = 0;
        foreach (DifficultySettings.DifficultyMeter dm in _difficultyMeters)
        {
            if (difficultyLevel < dm.level && dm.meters < meters)
                difficultyLevel = dm.level;
        }

        return difficultyLevel;
    }

    /// <summary>
    /// Clears the batch and the recent-id memory but keeps the best distance and expert ratio.
    /// </summary>
    public void Reset()
    {
        lastUsedFormations.Clear();
        tmpLevelsToPick.Clear();
        _currentDifficulty = 0;
        _currentFormationCounts.Clear();
    }

    /// <summary>
    /// Declared with new, so it hides object.ToString: only calls through a FormationController
    /// reference reach it.
    /// </summary>
    new public string ToString()
    {
        string str = "Diff: " + _currentDifficulty +" | Expert Ratio: " + _expertLevelRatio.ToString("F2") + " | Lvls: ";

        foreach (FormationCount fc in _currentFormationCounts)
        {
            str += " ";
            if (fc.cid == 0)
                str += "Easy";
            else if (fc.cid == 1)
                str += "Medium";
            else if (fc.cid == 2)
                str += "Hard";
            else if (fc.cid == 3)
                str += "X Hard";
            str += ": " + fc.remainingCount;
        }

        return str;
    }
}
