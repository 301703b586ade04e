/*
 * Serializable campaign index holding one index entry per level pack.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CampaignIndex
{
    public List<LevelPackIndex> levelPackIndexes;
}
