/*
 * Holds one level's lock object, its two logos and its stars keyed by game type, and shows them as
 * DataController's saved progress says. The controller creates it, fills the star dictionary after
 * construction and calls Load once. Later changes arrive through the controller's handlers, which
 * use GetStar and LoadLogo.
 */
using UnityEngine;
using System.Collections.Generic;
using OBTAVEL_Prototype;
using DG.Tweening;
using System;

public class Location
{
    public Location(LocationType location,
                    GameObject lockGameObject,
                    GameObject logoWhiteAndBlack,
                    GameObject logoColorized,
                    Dictionary<GameType, Star> gameTypeStars)
    {
        this.location = location;
        this.lockGameObject = lockGameObject;
        this.logoWhiteAndBlack = logoWhiteAndBlack;
        this.logoColorized = logoColorized;
        this.gameTypeStars = gameTypeStars;
    }

    public LocationType location { get; private set; }
    public Dictionary<GameType, Star> gameTypeStars { get; private set; }
    public GameObject lockGameObject { get; private set; }
    public GameObject logoWhiteAndBlack { get; private set; }
    public GameObject logoColorized { get; private set; }

    /// <summary>
    /// An open location shows only the colour logo, and a closed one shows only the black-and-white
    /// logo.
    /// </summary>
    public void LoadLogo(bool isOpen)
    {
        logoWhiteAndBlack.SetActive(!isOpen);
        logoColorized.SetActive(isOpen);
    }

    /// <summary>
    /// Logs an error and returns null for a game with no star. The controller's callers use the
    /// result directly.
    /// </summary>
    public Star GetStar(GameType gameType)
    {
        Star star = null;
        if (!gameTypeStars.TryGetValue(gameType, out star))
        {
            Logger.Error("Star type not found", null);
        }
        return star;
    }

    private void SetActiveLock(bool state)
    {
        lockGameObject.SetActive(state);
    }

    private void SetActiveStar(GameType gameType, bool isActive)
    {
        Star star = null;
        if (gameTypeStars.TryGetValue(gameType, out star))
        {
            star.SetActive(isActive);
        }
    }

    public void DisableStars()
    {
        foreach (KeyValuePair<GameType, Star> star in gameTypeStars)
        {
            star.Value.SetActive(false);
        }
    }

    /// <summary>
    /// Applies saved state. The lock is always hidden. In an open location, each finished game's
    /// star is active and still, each open unfinished game's star is active and bouncing, and the
    /// rest are inactive. In a closed location, every star is set inactive.
    /// </summary>
    public void Load()
    {
        DataController.LocationInfo locationInfo = DataController.GetLocationInfo(location);
        GameType[] gameTypeList = (GameType[])System.Enum.GetValues(typeof(GameType));
        int gameTypesCount = gameTypeList.Length;
        SetActiveLock(false);
        bool isOpen = locationInfo.IsOpened();
        LoadLogo(isOpen);
        if (isOpen)
        {
            for (int i = 0; i < gameTypesCount; i++)
            {
                Star star = null;
                gameTypeStars.TryGetValue(gameTypeList[i], out star);
                if (star != null)
                {
                    // Set active first, so a finished game's star keeps the active sprite when the
                    // loop continues past it.
                    star.SetActive(true);
                    if (locationInfo.IsGameTypeFinished(gameTypeList[i]))
                    {
                        continue;
                    }
                    if (locationInfo.IsGameTypeOpen(gameTypeList[i]))
                    {
                        star.StartBounce();
                    }
                    else
                    {
                        star.SetActive(false);
                    }
                }
                else
                {
                    Logger.Error("LOGICAL ERROR.", null);
                }
            }
        }
        else
        {
            DisableStars();
        }
    }

    /// <summary>
    /// Linear search over this location's stars. Returns null when none of them owns this collider.
    /// </summary>
    public Star GetStarByCollider2D(Collider2D collider2d)
    {
        foreach (KeyValuePair<GameType, Star> star in gameTypeStars)
        {
            if (star.Value.collider2d == collider2d)
            {
                return star.Value;
            }
        }
        return null;
    }
}
