/*
 * Draws a Fade button that restarts the fade on the target's MeshFadeIn, only when the target and
 * that component exist.
 */
using UnityEngine;
using DG.Tweening;

//フェードインの動作テスト
public class MeshFadeGUI : MonoBehaviour {

	public GameObject m_target ;
	MeshFadeIn m_fader ;
	Rect m_buttonrect ;
	// Use this for initialization
	void Start () {
		if ( m_target ) {
		 	m_fader = m_target.GetComponent<MeshFadeIn>() ;
		    m_buttonrect = new Rect( 10, 10, 80, 30 );
		}
	}

	void OnGUI () {
		
		if ( m_fader ) {
			if ( GUI.Button( m_buttonrect, "Fade" ) ) {
				m_fader.StartFade() ;
			}
		}
	}
}
