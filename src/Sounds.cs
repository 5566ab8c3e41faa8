/*
 * Plays the table's card, chip, check and fold sound effects through one static instance, chosen
 * by a sound name string. PlaySound maps each name to a coroutine with a start delay and a z
 * position, sometimes picking one of several clips at random. ChipSound instead builds a chip
 * sound name from a chip count and hands it to a CustomAnimator. Each coroutine waits its delay,
 * then plays a one-shot clip with AudioSource.PlayClipAtPoint at (0, 0, z), using the clips
 * assigned on the singleton.
 */
using UnityEngine;
using System.Collections;

public class Sounds : MonoBehaviour {

    /// <summary>
    /// Set by the first instance to run Start; later instances deactivate their own GameObject.
    /// PlaySound dereferences it, so a Sounds object must have started before any sound is
    /// requested.
    /// </summary>
    static private Sounds singleton;
	
    /// <summary>
    /// The chip clips are replaced by the matching coin clips when AppConfig.grandmaUsesCookies is
    /// above 0 and Game.tableNum is 0.
    /// </summary>
    public AudioClip chip1;
    public AudioClip chip2;
    public AudioClip chip3;
    public AudioClip chips;

    public AudioClip coin1;
    public AudioClip coin2;
    public AudioClip coin3;
    public AudioClip coins;

    public AudioClip deal1;
    public AudioClip deal2;
    public AudioClip deal3;

    public AudioClip check1;
    public AudioClip check2;
    public AudioClip check3;

    public AudioClip fold1;
    public AudioClip fold2;
    public AudioClip fold3;
    public AudioClip fold4;
    public AudioClip fold5;

    /// <summary>
    /// Static counter shared by all DealSound calls, so successive deals rotate through the three
    /// deal clips.
    /// </summary>
    static private int lastDealSound = 0 ;

    /// <summary>
    /// When true, PlaySound and ChipSound return before starting anything. Coroutines that have
    /// already started still play.
    /// </summary>
    static public bool noSound = false;

    public void Start() {
        if (singleton != null) {
            gameObject.SetActive (false);
            return;
        }
        singleton = this ;
    }

    /// <summary>
    /// Returns the delay unchanged. Every chip, check and fold coroutine passes its delay through
    /// here, but DealSound does not.
    /// </summary>
    public float HardwareDelay(float delay) {
        return delay;
    }
	
    public IEnumerator DealSound(float delay, int z){
	
        yield return new WaitForSeconds (delay);

        // Advanced before playing, so starting from 0 the order is deal2, deal3, deal1, then
        // repeating.
        lastDealSound = (lastDealSound + 1) % 3;
        if (lastDealSound == 0) {
            AudioSource.PlayClipAtPoint(singleton.deal1, new Vector3(0.0f, 0.0f, z));
        }
        if (lastDealSound == 1) {
            AudioSource.PlayClipAtPoint(singleton.deal2, new Vector3(0.0f, 0.0f, z));
        }
        if (lastDealSound == 2) {
            AudioSource.PlayClipAtPoint(singleton.deal3, new Vector3(0.0f, 0.0f, z));
        }
	
    }

    public IEnumerator ChipSound1(float delay, int z){
	
        delay = HardwareDelay (delay) ;
        yield return new WaitForSeconds (delay);
        // Plays the coin clip instead of the chip clip under the same condition in all four chip
        // coroutines.
        if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0) {
            AudioSource.PlayClipAtPoint (singleton.coin1, new Vector3 (0.0f, 0.0f, z));
        } else {
            AudioSource.PlayClipAtPoint (singleton.chip1, new Vector3 (0.0f, 0.0f, z));
        }
	
    }

    public IEnumerator ChipSound2(float delay, int z){
	
        delay = HardwareDelay (delay) ;
        yield return new WaitForSeconds (delay);
        if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0) {
            AudioSource.PlayClipAtPoint (singleton.coin2, new Vector3 (0.0f, 0.0f, z));
        } else {
            AudioSource.PlayClipAtPoint (singleton.chip2, new Vector3 (0.0f, 0.0f, z));
        }
        
    }

    public IEnumerator ChipSound3(float delay, int z){

        delay = HardwareDelay (delay) ;
        yield return new WaitForSeconds (delay);
        if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0) {
            AudioSource.PlayClipAtPoint (singleton.coin3, new Vector3 (0.0f, 0.0f, z));
        } else {
            AudioSource.PlayClipAtPoint (singleton.chip3, new Vector3 (0.0f, 0.0f, z));
        }

    }

    public IEnumerator ChipsSound(float delay, int z){

        delay = HardwareDelay (delay) ;
        yield return new WaitForSeconds (delay);
        if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0) {
            AudioSource.PlayClipAtPoint (singleton.coins, new Vector3 (0.0f, 0.0f, z));
        } else {
            AudioSource.PlayClipAtPoint (singleton.chips, new Vector3 (0.0f, 0.0f, z));
        }

    }

    /// <summary>
    /// The check and fold coroutines have no coin variant and always play their own clip.
    /// </summary>
    public IEnumerator Check1(float delay, int z){

        delay = HardwareDelay (delay) ;
        yield return new WaitForSeconds (delay);
        AudioSource.PlayClipAtPoint(singleton.check1, new Vector3(0.0f, 0.0f, z));

    }

    public IEnumerator Check2(float delay, int z){

        delay = HardwareDelay (delay) ;
        yield return new WaitForSeconds (delay);
        AudioSource.PlayClipAtPoint(singleton.check2, new Vector3(0.0f, 0.0f, z));

    }

    public IEnumerator Check3(float delay, int z){

        delay = HardwareDelay (delay) ;
        yield return new WaitForSeconds (delay);
        AudioSource.PlayClipAtPoint(singleton.check3, new Vector3(0.0f, 0.0f, z));

    }

    public IEnumerator Fold1(float delay, int z){

        delay = HardwareDelay (delay) ;
        yield return new WaitForSeconds (delay);
        AudioSource.PlayClipAtPoint(singleton.fold1, new Vector3(0.0f, 0.0f, z));

    }

    public IEnumerator Fold2(float delay, int z){

        delay = HardwareDelay (delay) ;
        yield return new WaitForSeconds (delay);
        AudioSource.PlayClipAtPoint(singleton.fold2, new Vector3(0.0f, 0.0f, z));

    }

    public IEnumerator Fold3(float delay, int z){

        delay = HardwareDelay (delay) ;
        yield return new WaitForSeconds (delay);
        AudioSource.PlayClipAtPoint(singleton.fold3, new Vector3(0.0f, 0.0f, z));

    }

    public IEnumerator Fold4(float delay, int z){

        delay = HardwareDelay (delay) ;
        yield return new WaitForSeconds (delay);
        AudioSource.PlayClipAtPoint(singleton.fold4, new Vector3(0.0f, 0.0f, z));

    }

    public IEnumerator Fold5(float delay, int z){

        delay = HardwareDelay (delay) ;
        yield return new WaitForSeconds (delay);
        AudioSource.PlayClipAtPoint(singleton.fold5, new Vector3(0.0f, 0.0f, z));

    }

    static public void PlaySound( string soundName ){

        if (noSound) {
            return;
        }

        // The chip*_player sounds start 0.24 s late at z -6. The opponent ones start at 0.23 s at
        // z 0, and "chips" at 0.23 s at z -4.
        float baseTime = 0.23f ;
		
        // Each test is a separate if on the exact name, so an unknown name starts nothing.
        if( soundName.Equals("chip1_player") ){
            singleton.StartCoroutine(singleton.ChipSound1(baseTime + 0.01f, -6));
        }
        if( soundName.Equals("chip2_player") ){
            singleton.StartCoroutine(singleton.ChipSound2(baseTime + 0.01f, -6));
        }
        if( soundName.Equals("chip3_player") ){
            singleton.StartCoroutine(singleton.ChipSound3(baseTime + 0.01f, -6));
        }
        if( soundName.Equals("chip1_opponent") ){
            singleton.StartCoroutine(singleton.ChipSound1(baseTime + 0.00f, 0));
        }
        if( soundName.Equals("chip2_opponent") ){
            singleton.StartCoroutine(singleton.ChipSound2(baseTime + 0.00f, 0));
        }
        if( soundName.Equals("chip3_opponent") ){
            singleton.StartCoroutine(singleton.ChipSound3(baseTime + 0.00f, 0));
        }
        if( soundName.Equals("chips") ){
            singleton.StartCoroutine(singleton.ChipsSound(baseTime + 0.00f, -4));
        }

        if( soundName.Equals("chip_player") ){
            // The random value falls into three bands: below 0.33 picks ChipSound1, below 0.66
            // picks ChipSound2, and anything else picks ChipSound3. For example, 0.5 plays
            // ChipSound2 at z -5 with no delay.
            double rand = CryptoUtil.random();
            if( rand < 0.33 ){
                singleton.StartCoroutine(singleton.ChipSound1(0.0f, -5));
            }else if( rand < 0.66 ){
                singleton.StartCoroutine(singleton.ChipSound2(0.0f, -5));
            }else{
                singleton.StartCoroutine(singleton.ChipSound3(0.0f, -5));
            }
        }

        // Opponent checks use the same three bands at z -5, while hero checks below use z -7.
        if( soundName.Equals("check_opponent") ){
            double rand = CryptoUtil.random();
            if( rand < 0.33 ){
                singleton.StartCoroutine(singleton.Check1(0.0f, -5));
            }else if( rand < 0.66 ){
                singleton.StartCoroutine(singleton.Check2(0.0f, -5));
            }else{
                singleton.StartCoroutine(singleton.Check3(0.0f, -5));
            }
        }

        // Five bands of 0.2 pick the fold clip. For example, 0.45 lands in the third band and
        // plays Fold3. The hero's fold waits 0.25 s and plays at z 0.
        if( soundName.Equals("fold_hero") ){
            double rand = CryptoUtil.random();
            if( rand < 0.20 ){
                singleton.StartCoroutine(singleton.Fold1(0.25f, 0));
            }else if( rand < 0.40 ){
                singleton.StartCoroutine(singleton.Fold2(0.25f, 0));
            }else if( rand < 0.6 ){
                singleton.StartCoroutine(singleton.Fold3(0.25f, 0));
            }else if( rand < 0.8 ){
                singleton.StartCoroutine(singleton.Fold4(0.25f, 0));
            }else{
                singleton.StartCoroutine(singleton.Fold5(0.25f, 0));
            }
        }

        // Opponent folds use the same bands, with no delay, at z 1.
        if( soundName.Equals("fold_opponent") ){
            double rand = CryptoUtil.random();
            if( rand < 0.20 ){
                singleton.StartCoroutine(singleton.Fold1(0.0f, 1));
            }else if( rand < 0.40 ){
                singleton.StartCoroutine(singleton.Fold2(0.0f, 1));
            }else if( rand < 0.6 ){
                singleton.StartCoroutine(singleton.Fold3(0.0f, 1));
            }else if( rand < 0.8 ){
                singleton.StartCoroutine(singleton.Fold4(0.0f, 1));
            }else{
                singleton.StartCoroutine(singleton.Fold5(0.0f, 1));
            }
        }

        if( soundName.Equals("check_hero") ){
            double rand = CryptoUtil.random();
            if( rand < 0.33 ){
                singleton.StartCoroutine(singleton.Check1(0.0f, -7));
            }else if( rand < 0.66 ){
                singleton.StartCoroutine(singleton.Check2(0.0f, -7));
            }else{
                singleton.StartCoroutine(singleton.Check3(0.0f, -7));
            }
        }

        // The three deal names differ only in z: 0, -3 and -6. The clip itself comes from the
        // DealSound rotation, not from the name.
        if( soundName.Equals("deal_opponent") ){
            singleton.StartCoroutine(singleton.DealSound(0.0f, 0));
        }

        if( soundName.Equals("deal_community") ){
            singleton.StartCoroutine(singleton.DealSound(0.0f, -3));
        }
        if( soundName.Equals("deal_hero") ){
            singleton.StartCoroutine(singleton.DealSound(0.0f, -6));
        }
        
    }


    /// <summary>
    /// Buckets the count: up to 2 gives chip1, 3 to 5 gives chip2, and 6 or more gives chip3. For
    /// example, 4 chips for the player adds "chip2_player". Zero or negative counts fall in the
    /// first bucket.
    /// </summary>
    public static void ChipSound( int numChips, CustomAnimator animator, bool isPlayer ){
        
        if (noSound) {
            return;
        }

        // The built names are the ones PlaySound recognises for the delayed chip sounds.
        string player = "_opponent";
        if (isPlayer) {
            player = "_player" ;
        }

        if (numChips <= 2) {
            animator.AddSound ("chip1" + player);
        } else if (numChips <= 5) {
            animator.AddSound ("chip2" + player);
        } else {
            animator.AddSound ("chip3" + player);

        }
		
    }
	
}
