/*
 * Keeps two undo stacks for a shape that is being cut: one of boundary outlines paired with mesh
 * snapshots, and one of removed pieces with the cut line and side flags. The boundary stack always
 * keeps the state passed to the constructor as its bottom entry. BackInShapeHistory drops the
 * newest entry and hands back the one below it, which is the state to restore.
 * BackInRemovedShapeHistory pops and returns the newest removed piece. Reset returns both stacks
 * to their just-constructed contents.
 */
using UnityEngine;
using System.Collections.Generic;

public struct BoundaryShapeState
{
    public BoundaryShapeState(iSlash.ShapePoint[] shapePoints, MeshCreator.MeshSnapShot meshSnapShot)
    {
        // Array.Clone makes a shallow copy, so replacing or reordering entries in the caller's
        // array later does not change the stored history.
        this.shapePoints = shapePoints != null ? (iSlash.ShapePoint[])shapePoints.Clone() : null;
        this.meshSnapShot = meshSnapShot;
    }

    public iSlash.ShapePoint[]		shapePoints;
    public MeshCreator.MeshSnapShot	meshSnapShot;
}

public struct RemovedShapeState
{
    public RemovedShapeState(iSlash.ShapePoint[] shapePoints, Vector2 slashPoint1, Vector2 slashPoint2, bool firstShapeRemaining, bool firstShapeIsToTheRightOfCut)
    {
        this.shapePoints					= shapePoints != null ? (iSlash.ShapePoint[])shapePoints.Clone() : null;
        this.slashPoint1					= slashPoint1;
        this.slashPoint2					= slashPoint2;
        this.firstShapeRemaining			= firstShapeRemaining;
        this.firstShapeIsToTheRightOfCut	= firstShapeIsToTheRightOfCut;
    }

    public iSlash.ShapePoint[]	shapePoints;
    public Vector2				slashPoint1;
    public Vector2				slashPoint2;
    public bool					firstShapeRemaining;
    public bool					firstShapeIsToTheRightOfCut;
}

public class BoundaryShapeHistory
{
    List<BoundaryShapeState>	boundaryShapeHistory	= new List<BoundaryShapeState>(20);
    List<RemovedShapeState>		removedShapeHistory		= new List<RemovedShapeState>(20);
    
    public BoundaryShapeHistory(iSlash.ShapePoint[] shapePoints, MeshCreator.MeshSnapShot meshSnapShot)
    {
        boundaryShapeHistory.Add(new BoundaryShapeState(shapePoints, meshSnapShot));
    }

    public int shapeHistoryCount
    {
        // The bottom entry is the initial shape and can never be undone, so it is not counted;
        // after the constructor and two Add calls, Count is 3 and this returns 2.
        get { return boundaryShapeHistory.Count - 1; }
    }

    public int removedShapeHistoryCount
    {
        get { return removedShapeHistory.Count; }
    }

    public void AddBoundaryShapeHistory(iSlash.ShapePoint[] shapePoints, MeshCreator.MeshSnapShot meshSnapShot)
    {
        boundaryShapeHistory.Add(new BoundaryShapeState(shapePoints, meshSnapShot));
    }

    public void AddRemovedShapeHistory(iSlash.ShapePoint[] shapePoints, Vector2 slashPoint1, Vector2 slashPoint2, bool firstShapeRemaining, bool firstShapeIsToTheRightOfCut)
    {
        removedShapeHistory.Add(new RemovedShapeState(shapePoints, slashPoint1, slashPoint2, firstShapeRemaining, firstShapeIsToTheRightOfCut));
    }

    public bool BackInShapeHistory(out BoundaryShapeState shapeState)
    {
        int historyCount = boundaryShapeHistory.Count;

        // Only the initial state is left, so the stack stays untouched and the caller gets a
        // default state with false.
        if (historyCount == 1)
        {
            shapeState = new BoundaryShapeState();
            return false;
        }

        // With Count 3 this returns the entry at index 1 and removes index 2, so the returned
        // state becomes the new top.
        shapeState = boundaryShapeHistory[historyCount - 2];
        boundaryShapeHistory.RemoveAt(historyCount - 1);

        return true;
    }

    public bool BackInRemovedShapeHistory(out RemovedShapeState shapeState)
    {
        int historyCount = removedShapeHistory.Count;

        if (historyCount == 0)
        {
            shapeState = new RemovedShapeState();
            return false;
        }

        shapeState = removedShapeHistory[historyCount - 1];
        removedShapeHistory.RemoveAt(historyCount - 1);

        return true;
    }

    public void Reset()
    {
        // Keeps index 0; when only the initial state exists, Count - 1 is 0 and nothing is
        // removed.
        boundaryShapeHistory.RemoveRange(1, boundaryShapeHistory.Count - 1);
        removedShapeHistory.Clear();
    }
}
