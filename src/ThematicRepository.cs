/*
 * Chooses the thematics shown for a school level from the local store. Users without AdminGD
 * permission see only visible ones. A thematic is kept only when it has at least one lesson the
 * user may see, found by one lesson query per thematic. The AdminGD and offline state are read
 * from AppManager on each call.
 */
using System.Collections.Generic;
using SQLite;
using UnityEngine;

public class ThematicRepository : GenericRepository<Thematic>, IRepository<Thematic>
{
    private static ThematicRepository _instance;

    public static ThematicRepository Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ThematicRepository();
            }

            return _instance;
        }
    }

    public Thematic FindOneById(int id)
    {
        return FindOne(x => x.id == id);
    }

    public List<Thematic> FindBySchoolLevel(int schoolLevelId)
    {
        var thematics = FindAll();
        var permission = AppManager.Instance.GetUserPermission();
        if (permission != UserPermission.AdminGD)
        {
            // Thematics that are not visible are dropped before the lesson checks, so hidden ones
            // cost no queries.
            thematics = thematics.FindAll(x => x.visible);
        }

        var availbleThematics = new List<Thematic>();
        foreach (var thematic in thematics)
        {
            if (!IsThematicAvailble(thematic.id))
            {
                continue;
            }
            availbleThematics.Add(thematic);
        }

        if (permission == UserPermission.AdminGD)
        {
            // AdminGD users get every available thematic, whatever schoolLevelId is.
            return availbleThematics;
        }

        // -1 keeps all levels. For example, 2 keeps only thematics whose school_level is 2.
        return availbleThematics.FindAll(x => x.school_level == schoolLevelId || schoolLevelId == -1);
    }

    private bool IsThematicAvailble(int thematic)
    {
        Lesson lesson = null;
        var permission = AppManager.Instance.GetUserPermission();
        var isOfflineMode = AppManager.Instance.isOfflineMode;
        // Online AdminGD users count any lesson. Everyone else, and AdminGD users in offline mode,
        // count only lessons with is_public equal to 1.
        if (permission == UserPermission.AdminGD && !isOfflineMode)
        {
            lesson = LessonRepository.Instance.FindOne(x => x.thematic_id == thematic);
        }
        else
        {
            lesson = LessonRepository.Instance.FindOne(x => x.thematic_id == thematic && x.is_public == 1);
        }
        return lesson != null;
    }
}
