/*
 * Loading screen of the Cap loader type that plays a looping Spine animation on its small skeleton
 * graphic when parameters are set; the given loader parameters themselves are not read.
 */
using DrasaRa.Bathyscapher.SceneLoading;
using Spine.Unity;
using UnityEngine;

public class CapLoadingScreen : LoadingScreen
{
    [SerializeField] 
    public SkeletonGraphic smallBathyscapheSpine;
    
    [SerializeField] 
    public string animationName; 
    

    public override LoaderType Type
    {
        get { return LoaderType.Cap; }
    }

    public override void SetParameters(LoaderParams loaderParams)
    {
        smallBathyscapheSpine.Initialize( true);
        smallBathyscapheSpine.SetAllDirty();
        
        Spine.Animation animation1 = smallBathyscapheSpine.SkeletonData.FindAnimation(animationName);

        // An animation name not found in the skeleton data leaves the skeleton unanimated.
        if (animation1 != null)
        {
            smallBathyscapheSpine.AnimationState.SetAnimation(0, animation1, true);
        }
    }
}
