/*
 * Tests the design scene. Machines are placed from server data, and a picked machine is edited
 * through its position, rotation and scale fields. The camera is steered by axes, a mouse button
 * and the scroll wheel.
 */
using UnityEngine;
using Xunit;

public class DesignTests
{
    private static Transform Machine(string name) => App.Find<Transform>(name);

    [Fact]
    public void Machines_stand_at_the_servers_position_and_rotation()
    {
        App.Connect();
        App.Run("click Design");
        Assert.Equal("(5.00, 0.00, 0.00)", Machine("Line1.Conveyor2").position.ToString());
        Assert.Equal("(0.00, 180.00, 0.00)", Machine("Line1.Conveyor2").eulerAngles.ToString());
        Assert.Equal("(0.00, 0.00, 0.00)", Machine("Line1.Conveyor1").position.ToString());
        Assert.NotNull(Machine("Line1.Conveyor1").GetComponentInChildren<BoxCollider>());
    }

    [Fact]
    public void A_clicked_machine_shows_in_the_fields_which_move_rotate_and_scale_it()
    {
        App.Connect();
        App.Run("click Design", "pick Line1.Conveyor2");
        Assert.Equal("Line1.Conveyor2", App.Text("SelectedName"));
        Assert.Equal("5", App.Find<TMPro.TMP_InputField>("PosX").text);
        Assert.Equal("180", App.Find<TMPro.TMP_InputField>("RotY").text);

        // "type PosX" with no value clears the field, and the position then reads x = 0, so an
        // empty field counts as zero.
        App.Run("type PosZ 2.5", "type RotX 10", "type ScaleY 3", "type PosX");
        var machine = Machine("Line1.Conveyor2");
        Assert.Equal("(0.00, 0.00, 2.50)", machine.position.ToString());
        Assert.Equal("(10.00, 180.00, 0.00)", machine.eulerAngles.ToString());
        Assert.Equal("(1.00, 3.00, 1.00)", machine.localScale.ToString());
        Assert.Equal("(0.00, 0.00, 0.00)", Machine("Line1.Conveyor1").position.ToString());
    }

    [Fact]
    public void The_camera_moves_rotates_and_zooms()
    {
        App.Connect();
        App.Run("click Design");
        var camera = Camera.main;
        // Horizontal is held for exactly one frame, so the expected point is where that single
        // step leaves the camera.
        App.Run("axis Horizontal 1", "skip 1", "axis Horizontal 0");
        Assert.Equal("(12.50, 8.00, -8.00)", camera.transform.position.ToString());

        App.Run("axis Mouse X 2", "skip 1");
        // Mouse movement alone does not turn the camera; it turns only while mouse button 1 is
        // held, and one frame with Mouse X 2 gives 6 degrees.
        Assert.Equal(0, camera.transform.eulerAngles.y);
        App.Run("mouse 1 down", "skip 1", "mouse 1 up", "axis Mouse X 0");
        Assert.Equal(6, camera.transform.eulerAngles.y, 3);

        // One frame of scrolling changes both the perspective and the orthographic zoom.
        App.Run("axis Mouse ScrollWheel 1", "skip 1", "axis Mouse ScrollWheel 0");
        Assert.Equal(56, camera.fieldOfView);
        Assert.Equal(3, camera.orthographicSize);
    }
}
