using UnityEngine;

/// <summary>
/// A board layout: '1' a tile, '0' an open cell, anything else a fixed block; _count is the number
/// of tile cells.
/// </summary>
public class Board {
	public char[,] _layout;
	public int _count;

	public Board (int columns, int rows) {
		_layout = new char[columns, rows];
	}
}

internal class AnimalInfo {
	public Status _status;
	public GameObject _gameObject;

	public AnimalInfo (Status status) {
		_status = status;
	}
}

/// <summary>
/// A cell [column, row]; equal by value so List.Remove finds it.
/// </summary>
public class Location {
	public int _x;
	public int _y;

	public Location (int x, int y) {
		_x = x;
		_y = y;
	}

	public override bool Equals (object obj) {
		Location l = obj as Location;
		return l != null && l._x == _x && l._y == _y;
	}

	public override int GetHashCode () {
		return _x * 31 + _y;
	}
}

public class Pair {
	public int _ax, _ay, _bx, _by;

	public Pair (int ax, int ay, int bx, int by) {
		_ax = ax;
		_ay = ay;
		_bx = bx;
		_by = by;
	}
}
