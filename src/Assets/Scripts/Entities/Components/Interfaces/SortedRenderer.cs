/*
 * Pairs a renderer with the sort priority and layer lock that ISortedRendererProvider components
 * give to the entity's sorter.
 */
using System;
using UnityEngine;

public class SortedRenderer
{
    public Renderer renderer;
    public Priority priority;
    /// <summary>
    /// Neither constructor sets this; callers assign it when needed.
    /// </summary>
    public Func<Renderer, int> CustomSortOrder;
    public bool lockSortingLayer;

    /// <summary>
    /// Leaves the sorting layer unlocked.
    /// </summary>
    public SortedRenderer(Renderer renderer, Priority priority) : this(renderer, priority, false)
    {
    }
    
    public SortedRenderer(Renderer renderer, Priority priority, bool lockSortingLayer)
    {
        this.renderer = renderer;
        this.priority = priority;
        this.lockSortingLayer = lockSortingLayer;
    }
    
    public enum Priority
    {
        Default = 0,
        Medium = 5,
        High = 10
    }
}
