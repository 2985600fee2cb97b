/*
 * Each frame sets the material's _YPos from the target's world height plus a fade position;
 * StartFade resets that position to zero and Update raises it until it passes the padded mesh
 * height.
 */
using UnityEngine;
using DG.Tweening;

//高さを指定するとその高さで、フェードで現れるように表示するスクリプト
public class MeshFadeIn : MonoBehaviour {

	public GameObject m_target ;
	public float m_fadeTime = 3f; //ここで時間をかえる
	float m_heightofmesh ;
	Mesh m_mesh ;
	public float m_margin = 0.5f;
	public Material m_material;
	float m_presentposition ;
	bool m_fading ;
	// Use this for initialization
	void Start () {
		m_mesh = m_target.GetComponent<MeshFilter>().mesh;
		// The mesh height is padded by the margin at both ends, e.g. 2 plus 0.5 twice gives 3.
		m_heightofmesh = m_mesh.bounds.size.y + m_margin *2f ;
		m_material.SetFloat("_FadeMargin", m_margin);
		m_presentposition = 0f ; //フェード開始位置
	
	}
	
	void ChangePosition( float currenty ) {
		//アイテムの半分の高さ、margin位置を計算
		float diff = m_presentposition - m_heightofmesh /2f ; //メッシュの真ん中
		float y = currenty + m_mesh.bounds.center.y + diff ;
		m_material.SetFloat("_YPos", y );
	}
	// Update is called once per frame
	void Update () {
		if ( m_fading ) {
			// The position rises by 1/m_fadeTime per second, so a padded height of 3 with
			// m_fadeTime 3 takes 9 seconds.
			m_presentposition += Time.deltaTime / m_fadeTime;
			if ( m_presentposition > m_heightofmesh ) 
				m_fading = false ;
		}
		float cur_y = m_target.transform.position.y;
		this.ChangePosition ( cur_y );
	}

	public void StartFade () {
		m_presentposition = 0f ; //フェード開始位置
		m_fading = true ;
	}
	
}
