/*
 * Shows one of four face child objects named "Face_" plus the expression name, and records which
 * one is current. Setup runs lazily, so ChangeExpression works even when called before Awake.
 */
using UnityEngine;

public class DriverHead : MonoBehaviour 
{
	public enum Expression { Happy, Shock, Wince, Relief }

	public Expression currentExpression;

	GameObject[] faces;

	private void Awake()
	{
		if( faces == null )
			Setup();
	}

	void Setup()
	{
		faces = new GameObject[ 4 ];
		// A missing face child makes the gameObject access throw.
		for( int i = 0 ; i < 4 ; ++i )
			faces[ i ] = transform.Find( "Face_" + ( Expression )i ).gameObject;
	}

	public void ChangeExpression( Expression expression )
	{
		if( faces == null )
			Setup();

		for( int i = 0 ; i < faces.Length ; ++i )
			faces[ i ].SetActive( i == ( int )expression );

		currentExpression = expression;
	}
}
